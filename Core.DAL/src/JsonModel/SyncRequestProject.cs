/*
 * Builds a project's request entry holding its sections and a seven-character fingerprint of their
 * state, derived from each section's own sensor hash and edit time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.DAL.DBModel;
using Core.Utility;
using Core.Utility.Extentions;
using Newtonsoft.Json;

namespace Core.DAL.JsonModel
{
    public class SyncRequestProject : SyncRequestEntityBase<Project>
    {
        [JsonProperty("sections_hash")]
        public string SectionsHash { get; private set; }

        [JsonProperty("sections")]
        public IList<SyncRequestSection> Sections { get; set; } = new List<SyncRequestSection>();

        public SyncRequestProject(Project entity) : base(entity)
        {
            // Sorting by UUID keeps the fingerprint independent of the order in which sections are
            // stored.
            var sections = entity.Sections?.OrderBy(section => section.UUID).ToList();
            var tempString = new List<string>();
            
            if (sections != null && sections.Count() > 0)
            {
                foreach (var section in sections)
                {
                    var item = new SyncRequestSection(section);
                    Sections.Add(item);
                    // Each part is "sensorsHash-editedAt", so a changed sensor changes the section
                    // hash and, through it, this project hash.
                    tempString.Add($"{item.SensorsHash}-{section.EditedAt}");
                }
            }

            // Example: sections with hashes a1b2c3d and e4f5a6b, edited at 10 and 20, give the
            // parts "a1b2c3d-10" and "e4f5a6b-20". These are joined with ".", hashed, and then
            // cut.
            SectionsHash = tempString.Join(".").MD5();
            // A null or short hash is only logged and kept as is. Otherwise only its first seven
            // characters are sent.
            if (SectionsHash == null || SectionsHash.Length < 7)
                Logger.Debug("SectionsHash:imposiblecase");
            else
                SectionsHash = SectionsHash.Substring(0,7);
        }
    }
}
