/*
 * Tests the data classes directly against the test database: save, load, equality, delete,
 * validation and global settings. Every call here goes through the static connection that the
 * constructor sets on ts_evt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;
using Xunit;

namespace Jalbeno.Tests
{
    [Collection("Host")]
    public class DataLayerTests
    {
        public DataLayerTests(HostFixture host)
        {
            // Sets static state that DataCache and every data class here use, so it must be set
            // before any of them run; other tests in the collection share it.
            ts_evt.aktConnection = host.Db.Connection;
        }

        [Fact]
        public void ObjectsAreSavedLoadedComparedAndDeletedByKey()
        {
            var season = ts_evt.DataCache.GetDataNew<ts_DataSeason_C, ts_DataSeason>();
            season.Name = "New";
            season.Start = new DateTime(2040, 8, 1);
            season.Ende = new DateTime(2041, 7, 31);
            // The first Save inserts and assigns SeasonId; the second Save updates that same row,
            // so the load below sees "Renamed".
            season.Save();
            season.Name = "Renamed";
            season.Save();

            var loaded = ts_evt.DataCache.GetDataByPrimaryKey<ts_DataSeason_C, ts_DataSeason>(season.SeasonId);
            Assert.Equal("Renamed", loaded.Name);
            Assert.Equal(season.Ende, loaded.Ende);
            // Compares an object from the cache with one read fresh through a collection; == and
            // Distinct treat both as one, because they share a primary key.
            Assert.True(loaded == new ts_DataSeason_C(ts_evt.aktConnection).Single(s => s.SeasonId == season.SeasonId));
            Assert.Single(new[] { loaded, season }.Distinct());

            loaded.Delete();
            // After deleting, the three lookup forms differ: the OrDefault form gives null, the
            // plain form throws KeyNotFoundException, and the plural form gives an empty result.
            Assert.Null(ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataSeason_C, ts_DataSeason>(season.SeasonId));
            Assert.Throws<KeyNotFoundException>(() => ts_evt.DataCache.GetDataByPrimaryKey<ts_DataSeason_C, ts_DataSeason>(season.SeasonId));
            Assert.Empty(ts_evt.DataCache.GetDataByPrimaryKeysOrDefault<ts_DataSeason_C, ts_DataSeason>(new[] { season.SeasonId }));
        }

        [Fact]
        public void AFailedSaveReportsItsReason()
        {
            var season = ts_evt.DataCache.GetDataNew<ts_DataSeason_C, ts_DataSeason>();
            string message = null;

            // A new season with no name must not save, and the reason must come back through the
            // ref message.
            Assert.False(season.Save(ref message));
            Assert.Contains("name", message);
        }

        [Fact]
        public void GlobalSettingsAreStoredPerOwner()
        {
            // A fresh owner per run keeps this from reading values that earlier runs stored; the
            // last Set wins, and another owner still gets the default.
            var owner = Guid.NewGuid().ToString();
            Assert.Equal("default", ts_DataSetting_C.GetGlobalSetting("Module", "Item", owner, "default"));

            ts_DataSetting_C.SetGlobalSetting("Module", "Item", owner, "first");
            ts_DataSetting_C.SetGlobalSetting("Module", "Item", owner, "second");

            Assert.Equal("second", ts_DataSetting_C.GetGlobalSetting("Module", "Item", owner, "default"));
            Assert.Equal("default", ts_DataSetting_C.GetGlobalSetting("Module", "Item", owner + "x", "default"));
        }
    }
}
