/*
 * xUnit tests of how BDHelper loads the catalogue and stores surveys. NewDataFolder points the
 * static BDHelper.DataFolder at a fresh, empty temporary folder, and SyncManagerTests reuses it.
 * Because that folder setting is shared static state, parallel test runs are turned off for the
 * whole assembly.
 */
using System;
using System.IO;
using BelbeTra.VendingMachines.Tagging.Core;
using BelbeTra.VendingMachines.Tagging.Core.Data;
using Newtonsoft.Json.Linq;
using Xunit;

// BDHelper and SyncManager keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelbeTra.VendingMachines.Tagging.Tests
{
    public class BDHelperTests
    {
        internal static string NewDataFolder()
        {
            // A new Guid per call keeps the tests from seeing each other's files. The folders are
            // not deleted afterwards.
            var folder = Path.Combine(Path.GetTempPath(), "tagging-tests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            BDHelper.DataFolder = folder;
            return folder;
        }

        [Fact]
        public void ShippedCatalogueLoadsAndFindsProductsByCode()
        {
            // This relies on a Data folder in the test output whose catalogue holds a double-sided
            // product with the code CORACAO.
            BDHelper.DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            BDHelper.LoadDatabase();

            Assert.False(BDHelper.HasNoProducts());
            Assert.True(BDHelper.GetProductByCode("CORACAO").DoubleSided);
            // An unknown code gives null rather than an exception.
            Assert.Null(BDHelper.GetProductByCode("UNKNOWN"));
        }

        [Fact]
        public void EmptyDataFolderHasNoProducts()
        {
            NewDataFolder();
            BDHelper.LoadDatabase();

            Assert.True(BDHelper.HasNoProducts());
        }

        [Fact]
        public void SaveSurveyKeepsRatedAndUnratedSurveysWithTheirCards()
        {
            NewDataFolder();
            var rated = Guid.NewGuid();
            var unrated = Guid.NewGuid();

            // Pending surveys come back in save order with their card ids. A Survey is stored as
            // JSON with the enum as a number (VerySatisfied reads back as 5), and a plain object
            // is stored as an empty JSON object.
            BDHelper.SaveSurvey(rated, new Survey { OverallSatisfactionLevel = SatisfactionLevel.VerySatisfied });
            BDHelper.SaveSurvey(unrated, new object());

            var pending = BDHelper.GetPendingSurveys();
            Assert.Equal(new[] { rated, unrated }, new[] { pending[0].CardId, pending[1].CardId });
            Assert.Equal(5, (int)((JObject)pending[0].Survey)["OverallSatisfactionLevel"]);
            Assert.Empty((JObject)pending[1].Survey);
        }
    }
}
