/*
 * Realm-stored image bytes that Section and Sensor objects reference through their Image property.
 * ImageBytes reads the Realm column when the object is managed and a private field otherwise. Two
 * backlink queries find the objects pointing at this image. OwnerSection and OwnerSensor return
 * the first of each, unless mockup mode substitutes values set directly.
 */
using Core.Utility;
using Core.DAL.JsonModel;
using Realms;
using System.Linq;
using Core.Utility.Services;
using Newtonsoft.Json;
using Core.DAL.DBModel;

namespace Core.DAL.DBModel
{
	/// <summary>
	/// 本地图片
	/// </summary>
	[Preserve(AllMembers = true)]
	public class LocalImage : RealmObject, IEntity
	{
		private byte[] _imageBytes;
		[Preserve]
		public byte[] ImageBytes 
        { 
			get
			{
				if (base.IsManaged)
					return GetByteArrayValue("ImageBytes");
				return _imageBytes;
			}
			set
			{
				if (base.IsManaged == false)
				{
					_imageBytes = value;
					RaisePropertyChanged("ImageBytes");
				}
				else
					SetByteArrayValue("ImageBytes", value);
			}
		}

		/// <summary>
		/// Cached on first read; an unmanaged image yields an empty query, and that first result is
		/// reused on later reads.
		/// </summary>
		private IQueryable<Section> _sectionOwners;
        [Backlink(nameof(Section.Image))]
		public IQueryable<Section> SectionOwners
		{
			get
			{
				if (_sectionOwners == null)
				{
					if (base.IsManaged)
						_sectionOwners = GetBacklinks<Section>("SectionOwners");
					else
						_sectionOwners = Enumerable.Empty<Section>().AsQueryable();
				}
				return _sectionOwners;
			}
		}
        
		private IQueryable<Sensor> _sensorOwners;
        [Backlink(nameof(Sensor.Image))]
		public IQueryable<Sensor> SensorOwners
		{
			get
			{
				if (_sensorOwners == null)
				{
					if (base.IsManaged)
						_sensorOwners = GetBacklinks<Sensor>("SensorOwners");
					else
						_sensorOwners = Enumerable.Empty<Sensor>().AsQueryable();
				}
				return _sensorOwners;
			}
		}

		Section _mockSection;
		[Ignored]
		public Section OwnerSection
		{
			get
			{
				if (GlobleValues.IsMockup)
					return _mockSection;
				// Null when no Section references this image; OwnerSensor below follows the same
				// rule for Sensor.
				return SectionOwners.FirstOrDefault();
			}
			set
			{ 
				if (GlobleValues.IsMockup)
					_mockSection = value;
			}
		}

		Sensor _mockSensor;
		[Ignored]
		public Sensor OwnerSensor
		{
			get
			{
				if (GlobleValues.IsMockup)
					return _mockSensor;
				return SensorOwners.FirstOrDefault();
			}
			set
			{ 
				if (GlobleValues.IsMockup)
					_mockSensor = value;
			}
		}

        #region IEntity 实现
        /// <summary>
        /// These IEntity and IEntityWithImage members are [Ignored], so they are not written to the
        /// Realm file and hold values only on this in-memory instance. No property of this type is
        /// a Realm primary key.
        /// </summary>
        [Ignored]
        public string UUID
        {
            get;
            set;
        }

        [Ignored]
        public string Name
        {
            get;
            set;
        }       

        [Ignored]
        public bool IsDeleted
        {
            get;
            set;
        }

        [Ignored]
        public long CreatedAt
        {
            get;
            set;
        }

        [Ignored]
        public long EditedAt
        {
            get;
            set;
        }

        [Ignored]
        public long DeletedAt
        {
            get;
            set;
        }
        #endregion

        #region IEntityWithImage 实现
        [Ignored]
        public string ImageLink
        {
            get;
            set;
        }

        [Ignored]
        public LocalImage Image
        {
            get;
            set;
        }
		#endregion

        /// <summary>
        /// IsDemo is likewise kept only in memory.
        /// </summary>
        [Ignored]
        public bool IsDemo
        {
            get;
            set;
        }
	}
}
