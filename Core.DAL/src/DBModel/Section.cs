/*
 * Section is a record stored in Realm and also sent as JSON. It holds a name, a comment, an image
 * link, timestamps and flags, a list of sensors, and a backlink to the projects that own it.
 * Read-only properties marked Ignored work out the latest sensor update, the DateTime values and a
 * localized "last updated" text. When GlobleValues.IsMockup is set, Project reads and writes a
 * private field instead of the backlink. GetImageStream uses an in-memory LocalImage if there is
 * one, and otherwise fetches the image through CacheImageManager.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using Core.Utility;
using Core.Utility.Properties;
using Core.Utility.Services;
using Core.DAL.JsonModel;
using Newtonsoft.Json;
using Xamarin.Forms;
using Core.Utility.Extentions;
using Realms;
using System.IO;

namespace Core.DAL.DBModel
{
    public class Section : RealmObject,IEntity,IEntityWithImage
    {
        [PrimaryKey]
        [MapTo("uuid")]
        [JsonProperty("uuid")]
		public string UUID { get; set; } = System.Guid.NewGuid().ToString();

        [MapTo("name")]
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("is_deleted")]
        [MapTo("isDeleted")]
        public bool IsDeleted { get; set; } = false;

        /// <summary>
        /// It has no JsonProperty, so JSON uses the plain property name for this flag.
        /// </summary>
        [MapTo("isDraft")]
        public bool IsDraft { get; set; } = false;

        [MapTo("editedAt")]
        [JsonProperty("edited_at_timestamp")]
        public Int64 EditedAt { get; set; } = 0;

        [MapTo("createdAt")]
        [JsonProperty("created_at_timestamp")]
        public Int64 CreatedAt { get; set; } = 0;

        [MapTo("deletedAt")]
        [JsonProperty("deleted_at_timestamp")]
        public Int64 DeletedAt { get; set; } = 0;

        [MapTo("dataUpdatedAt")]
        [JsonProperty("data_updated_at_timestamp")]
        public Int64 DataUpdatedAt { get; set; } = 0;

        [MapTo("comment")]
        [JsonProperty("comment")]
        public string Comment { get; set; }

        [MapTo("imageLink")]
        [JsonProperty("image_link")]
        public string ImageLink { get; set; }


        #region Related Entities

        [JsonProperty("sensors")]
        [MapTo("sensors")]
        public IList<Sensor> Sensors { get; } = new List<Sensor>();


        [MapTo("project")]
        [Backlink(nameof(Project.Sections))]
        [JsonIgnore]
        public IQueryable<Project> Owners { get; } = Enumerable.Empty<Project>().AsQueryable();

        #endregion

        #region Extra Entities

        [MapTo("isRead")]
        [JsonIgnore]
        public bool IsRead {get;set;} = true;
        #endregion

        #region Ignored Properties

        [Ignored]
        [JsonIgnore]
        public Project Project
        {
            get
            {
                // In mockup mode both accessors use _mockProject. Otherwise the setter does
                // nothing, and the getter returns the first owning project or null.
                if (GlobleValues.IsMockup)
                {
                    return _mockProject;
                }
                return Owners.FirstOrDefault();
            }
            set
            {
                if (GlobleValues.IsMockup)
                {
                    _mockProject = value;
                }
            }
        }
        private Project _mockProject;

        [Ignored]
        [JsonIgnore]
        public Int64 LastUpdatedSensor
        {
            get
            {
                if (Sensors == null || Sensors.Count == 0)
                {
                    return 0;
                }
                // Deleted sensors are skipped. For example, sensors with DataUpdatedAt 100
                // (deleted) and 80 give 80. If every sensor is deleted, the result falls through
                // to 0.
                var lastSensor = Sensors.Where((Sensor) => {
                    return !Sensor.IsDeleted;
                })?.OrderByDescending( (sensor) =>
                {
                    return sensor.DataUpdatedAt;
                })?.FirstOrDefault();
                if (lastSensor == null)
                {
                    return 0;
                }
                return lastSensor.DataUpdatedAt;
            }
        }

        [Ignored]
        [JsonProperty("sync_status")]
        public SyncStatusType SyncStatus { get; set; }
        #endregion

        #region Image

        [JsonIgnore]
        public LocalImage Image { get; set; }

        public async Task<Stream> GetImageStream()
        {
            // A null or empty link returns null, even when Image is set.
            if (ImageLink == null || ImageLink == string.Empty)
            {
                return null;
            }

            if (Image != null)
            {
                // An image held locally wins over the remote copy.
                return Image.ImageBytes.ToImageStream();
            }

            // Otherwise PropertyGenerator turns the link into a URI, and the stream comes through
            // the cache manager.
            return await CacheImageManager.GetAndCacheImage(PropertyGenerator.GetAzureImageURI(ImageLink));
        }

        #endregion

        #region Getter Methods

        [Realms.Ignored]
        [JsonIgnore]
        public DateTime DataUpdatedDateTime
        {
            get
            {
                // The stored number is handed to the helper as seconds.
                return DateTimeTool.RevertDateTimeFromSecond(DataUpdatedAt);
            }
        }

        [Realms.Ignored]
        [JsonIgnore]
        public DateTime EditedDateTime
        {
            get {
                return DateTimeTool.RevertDateTimeFromSecond(EditedAt);
            }
        }

        public override bool Equals(Object obj)
        {
            if (this == obj)
            {
                return true;
            }
            if (obj == null)
            {
                return false;
            }

            // The types must match exactly, so a subclass instance is never equal to a Section.
            if (GetType() != obj.GetType())
            {
                return false;
            }
            Section section = (Section)obj;

            // UUID, flags, timestamps and sensors are not compared. Two separate records with the
            // same name, comment, link and image count as equal.
            if(VersusTool<string, string>.Equals(Name,section.Name)
                && VersusTool<string, string>.Equals(Comment,section.Comment)
                && VersusTool<string, string>.Equals(ImageLink, section.ImageLink))
            {
                // If this Image is null, the result is true only when the other Image is also
                // null.
                return Image?.Equals(section.Image) ?? (object)Image == (object)section.Image;
            }
            return false;
        }

        public Section Copy()
        {
            Section section = new Section();
            // The helper copies the primitive fields. The next line shares the same LocalImage
            // instance, not a duplicate.
            VersusTool<Section, Section>.CopyPrimitiveFields(this, section);
            section.Image = Image;
            return section;
        }
        #endregion


        #region Realm Properties

        [Realms.Ignored]
        [JsonIgnore]
        public string LastUpdateString
        {
            get
            {
                // The localized prefix is joined directly to the time-difference text worked out
                // from DataUpdatedAt.
                return StringService.GetLocalizedString("all_lastupdated") + DateTimeTool.GetTimeDifferenceString(DataUpdatedAt);
            }
        }

        #endregion
    }
}
