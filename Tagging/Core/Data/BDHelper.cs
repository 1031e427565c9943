using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using BelbeTra.VendingMachines.Tagging.Objects;
using Newtonsoft.Json;

namespace BelbeTra.VendingMachines.Tagging.Core.Data
{
    /// <summary>
    /// A survey kept until the sync server has received it.
    /// </summary>
    public class SurveyRecord
    {
        public Guid CardId { get; set; }
        public DateTime Date { get; set; }
        public object Survey { get; set; }
    }

    /// <summary>
    /// The local data: the product catalogue and the surveys not yet sent, as JSON files of the
    /// data folder. Every access takes one lock, so a sync that writes never meets a reader.
    /// </summary>
    public static class BDHelper
    {
        private const string CK_ProductsFile = "products.json";
        private const string CK_SurveysFile = "surveys.json";

        private static readonly object _lock = new object();
        private static List<Product> _products = new List<Product>();

        /// <summary>
        /// The appSettings key DataFolder, relative to the program folder unless absolute.
        /// </summary>
        public static string DataFolder { get; set; } =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DataFolder"] ?? "Data");

        public static void LoadDatabase()
        {
            lock (_lock)
            {
                _products = ReadFile<List<Product>>(CK_ProductsFile);
            }
        }

        public static bool HasNoProducts()
        {
            lock (_lock)
            {
                return _products.Count == 0;
            }
        }

        public static Product GetProductByCode(string code)
        {
            lock (_lock)
            {
                return _products.FirstOrDefault(p => p.Code == code);
            }
        }

        public static List<Product> GetProducts()
        {
            lock (_lock)
            {
                return new List<Product>(_products);
            }
        }

        public static void SaveProducts(List<Product> products)
        {
            lock (_lock)
            {
                WriteFile(CK_ProductsFile, products);
                _products = products;
            }
        }

        public static void SaveSurvey(Guid cardId, object survey)
        {
            lock (_lock)
            {
                var surveys = ReadFile<List<SurveyRecord>>(CK_SurveysFile);
                surveys.Add(new SurveyRecord { CardId = cardId, Date = DateTime.Now, Survey = survey });
                WriteFile(CK_SurveysFile, surveys);
            }
        }

        public static List<SurveyRecord> GetPendingSurveys()
        {
            lock (_lock)
            {
                return ReadFile<List<SurveyRecord>>(CK_SurveysFile);
            }
        }

        /// <summary>
        /// Removes the first records, the ones a sync has sent; surveys saved meanwhile were
        /// appended after them and stay.
        /// </summary>
        public static void RemoveSentSurveys(int count)
        {
            lock (_lock)
            {
                var surveys = ReadFile<List<SurveyRecord>>(CK_SurveysFile);
                surveys.RemoveRange(0, Math.Min(count, surveys.Count));
                WriteFile(CK_SurveysFile, surveys);
            }
        }

        private static T ReadFile<T>(string fileName) where T : new()
        {
            var path = Path.Combine(DataFolder, fileName);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : new T();
        }

        private static void WriteFile(string fileName, object content)
        {
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(Path.Combine(DataFolder, fileName), JsonConvert.SerializeObject(content, Formatting.Indented));
        }
    }
}
