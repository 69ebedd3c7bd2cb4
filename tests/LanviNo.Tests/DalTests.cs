/*
 * Tests the data layer through DALServiceManager.UISingleton after the host starts the DAL's app
 * type. Many tests use a folder from Head.NewDataFolder, so a second Start on that folder reopens
 * the same database. The tests cover linked project, section and sensor storage, updates that copy
 * fields, and active and archived lists filtered by the current account. They also cover rollback,
 * recovery after a failed write, live-query notifications, and migration of older files: one
 * written directly at schema version 8 and one in version-one JSON form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Authentication.Model;
using Core.DAL.DBModel;
using Core.DAL.DBServices;
using Realms;
using Xunit;

namespace LanviNo.Tests
{
    /// <summary>The database through DALServiceManager and its repositories, as the app uses them.</summary>
    public class DalTests
    {
        static DALServiceManager Start(string dataFolder = null)
        {
            Head.Start("Core.DAL.LanviNo.App", dataFolder);
            return DALServiceManager.UISingleton();
        }

        static Project AddProject(DALServiceManager dal, string name)
        {
            var project = new Project { Name = name };
            // Asserting here makes a test fail at the insert itself rather than at a later lookup.
            Assert.True(dal.Add(project));
            return project;
        }

        [Fact]
        public void ProjectSectionAndSensorAreStoredWithTheirLinksAndReadAfterAReopen()
        {
            var folder = Head.NewDataFolder();
            var dal = Start(folder);
            var threshold = new ParameterThreshold { Name = "Cold", TempLimitLower = 5, TempLimitUpper = 30 };
            var mix = new ConcreteMix { Name = "C30", Method = "a", A = 10, B = 5, Datum = -10 };
            dal.Add(threshold);
            dal.Add(mix);
            var project = AddProject(dal, "Bridge");
            var section = new Section { Name = "Deck", Comment = "north" };
            Assert.True(dal.AddSectionToProject(section, project));
            var sensor = new Sensor { Name = "S1", MacAddress = "AA:BB" };
            // The list is stored through SetTemperatures and read back as TemperaturesData.
            sensor.SetTemperatures(new List<float> { 20, 21.5f });
            Assert.True(dal.AddSensorToSection(sensor, section));
            dal.LinkThresholdToSensor(threshold, sensor);
            dal.LinkConcreteMixToSensor(mix, sensor);

            // The same checks run on the live manager and on one from a fresh Start on the same
            // folder, so both the current state and the stored state are covered.
            foreach (var reopened in new[] { dal, Start(folder) })
            {
                var stored = reopened.GetSensorByUUID(sensor.UUID);
                Assert.Equal("Deck", stored.Section.Name);
                Assert.Equal("Bridge", stored.Section.Project.Name);
                Assert.Equal(new[] { "S1" }, reopened.GetSensorsBySectionUUID(section.UUID).Select(s => s.Name));
                Assert.Equal(new[] { "Deck" }, reopened.GetActiveSectionsByProjectUUID(project.UUID).Select(s => s.Name));
                Assert.Equal("Cold", stored.Threshold.Name);
                Assert.Equal("C30", stored.Mix.Name);
                Assert.Equal(new[] { 20f, 21.5f }, stored.TemperaturesData);
            }
        }

        [Fact]
        public void AnUpdateCopiesTheEditedFieldsIntoTheStoredEntity()
        {
            var dal = Start();
            var project = AddProject(dal, "Old");
            // The edit goes on a copy; Update(edited, project) copies its fields onto the stored
            // project and sets EditedAt above 0.
            var edited = project.Copy();
            edited.Name = "New";
            edited.LocationAddress = "Main St";

            Assert.True(dal.Update(edited, project));

            var stored = dal.GetProjectByUUID(project.UUID);
            Assert.Equal("New", stored.Name);
            Assert.Equal("Main St", stored.LocationAddress);
            Assert.True(stored.EditedAt > 0);
        }

        [Fact]
        public void ActiveAndArchivedProjectsFollowTheStateAndTheAccount()
        {
            var dal = Start();
            var kept = AddProject(dal, "Kept");
            var archived = AddProject(dal, "Archived");
            var deleted = AddProject(dal, "Deleted");
            dal.Archive(archived);
            // An archived project shows only in the archived list, and a deleted one shows in
            // neither list.
            dal.MarkDeleted(deleted);

            Assert.Equal(new[] { "Kept" }, dal.GetActiveProjects().Select(p => p.Name));
            Assert.Equal(new[] { "Archived" }, dal.GetArchivedProjects().Select(p => p.Name));
            dal.Rearchive(archived);
            // The names are sorted because the test does not depend on the order the active list
            // returns.
            Assert.Equal(new[] { "Archived", "Kept" }, dal.GetActiveProjects().Select(p => p.Name).OrderBy(n => n));

            // A company user sees the company's projects that name them, and not the anonymous ones.
            var account = Account.Current;
            account.AccountType = AccountType.Authed;
            account.CompanyUUID = "company-1";
            account.UUID = "user-1";
            // This project is created while the account is authed with the company, so it is the
            // only one listed.
            AddProject(dal, "Company");
            Assert.Equal(new[] { "Company" }, dal.GetActiveProjects().Select(p => p.Name));
            Assert.Equal(new[] { "Company" }, dal.GetActiveProjectsResult().ToList().Select(p => p.Name));
        }

        [Fact]
        public void ARolledBackTransactionLeavesNothing()
        {
            var dal = Start();
            var project = new Project { Name = "Draft" };
            var uuid = project.UUID;

            // With commit: false the write stays open, and CancelTransaction rolls it back.
            dal.Add(project, commit: false);
            dal.CancelTransaction();

            Assert.Null(dal.GetProjectByUUID(uuid));
            // An empty active list comes back as null, not as an empty sequence.
            Assert.Null(dal.GetActiveProjects());
        }

        [Fact]
        public void AWriteThatFailsLeavesTheDatabaseOpenToTheNextOne()
        {
            var dal = Start();
            var project = AddProject(dal, "Bridge");

            // A duplicate UUID makes Add return false instead of throwing.
            Assert.False(dal.Add(new Project { UUID = project.UUID, Name = "Copy" }));
            // Another manager on the same thread, as the sync opens one, shares the database.
            Assert.True(new DALServiceManager().Add(new ParameterThreshold { Name = "Cold" }));
        }

        [Fact]
        public void ALiveQueryIsToldOfAnInsert()
        {
            var dal = Start();
            var inserted = new List<int>();
            // The subscription is disposed when the using ends, so the insert notification has to
            // arrive within that block.
            using (dal.GetActiveProjectsResult().SubscribeForNotifications((sender, changes, error) =>
            {
                if (changes != null)
                    inserted.AddRange(changes.InsertedIndices);
            }))
            {
                AddProject(dal, "New");
            }

            // The new project is inserted at index 0 of the live result.
            Assert.Equal(new[] { 0 }, inserted);
        }

        [Fact]
        public void AnOlderDatabaseFileIsMigratedWhenOpened()
        {
            var folder = Head.NewDataFolder();
            Head.Start("Core.DAL.LanviNo.App", folder);
            var project = new Project { Name = "Old", CompanyUUID = "company-1", EditedAt = 100 };
            var sensor = new Sensor { Name = "S1", Temperatures = "20,21,22" };
            // Writes at schema version 8 through Realm directly, after the host has started but
            // before the DAL opens the file.
            using (var old = Realm.GetInstance(new RealmConfiguration("local.realm") { SchemaVersion = 8 }))
            using (var write = old.BeginWrite())
            {
                old.Add(project);
                old.Add(sensor);
                write.Commit();
            }

            // Opening through the DAL migrates the file: "20,21,22" becomes the float list, the
            // string is cleared, and EditedAt is reset to 0.
            var dal = Start(folder);

            var migrated = dal.GetSensorByUUID(sensor.UUID);
            Assert.Equal(new[] { 20f, 21f, 22f }, migrated.TemperaturesData);
            Assert.Null(migrated.Temperatures);
            Assert.Equal(0, dal.GetProjectByUUID(project.UUID).EditedAt);
        }

        [Fact]
        public void AVersionOneSectionWithoutItsProjectLeavesTheOtherSectionsLinked()
        {
            // The folder is created here because the file is written before any Start.
            var folder = Directory.CreateDirectory(Head.NewDataFolder()).FullName;
            File.WriteAllText(Path.Combine(folder, "local.realm"), @"{""schemaVersion"":1,""classes"":{""Project"":[{""$id"":1,""uuid"":""b0000000-0000-4000-8000-000000000001"",""name"":""Bridge""}],"
                + @"""Section"":[{""$id"":2,""uuid"":""b0000000-0000-4000-8000-000000000002"",""name"":""Loose"",""project"":null},"
                + @"{""$id"":3,""uuid"":""b0000000-0000-4000-8000-000000000003"",""name"":""Deck"",""project"":{""$ref"":1}}]}}");

            var dal = Start(folder);

            // The section whose project is null is dropped; Deck stays linked to Bridge.
            Assert.Equal(new[] { "Deck" }, dal.GetProjectByUUID("b0000000-0000-4000-8000-000000000001").Sections.Select(s => s.Name));
        }
    }
}
