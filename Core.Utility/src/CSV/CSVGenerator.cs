/*
 * Writes a sensor report to a CSV file in the report folder and hands back the file's path.
 * GetCSVFileAsyncAndFilePath stores the created file in the static csvFile and then runs
 * WriteContentsToCSVFile through TaskManager, which reads that field. The field must therefore be
 * set before the write runs; as it is shared by every call, csvFileLock lets one call at a time
 * use it. A failed write gives null. NewCSVModel supplies the lines in order: title, description
 * pairs, header, records and footers.
 */
namespace Core.Utility.CSV
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Text;
    using PCLStorage;
    using Utility;
    using Utility.Extentions;

    public class CSVGenerator
    {
        /// <summary>
        /// Each line ends with a carriage return alone.
        /// </summary>
        private const string NewLine = "\r";
        private const string CsvSeperator = ",";

        private static IFile csvFile;

        private static readonly SemaphoreSlim csvFileLock = new SemaphoreSlim(1, 1);

        public CSVGenerator()
        {

        }

		public static async Task<string> GetCSVFileAsyncAndFilePath(string fileName, NewCSVModel csvModel)
        {
            var reportFolder = await FileManager.GetSmartRockReportFolderAsync();
            // Without a report folder nothing is created and the caller gets null.
            if (reportFolder == null)
            {
                return null;
            }
            await csvFileLock.WaitAsync();
            try
            {
                csvFile = await FileManager.RegenerateFileAsync(reportFolder, fileName.ReplaceSpecialCharacters() + ".csv");

                var written = false;
                await TaskManager.StartBackgroundTask(async token =>
                {
                    try
                    {
                        // Any exception while writing, such as one from a null Descriptions or
                        // DataRecords, is logged and the caller gets null.
                        await WriteContentsToCSVFile(csvModel);
                        written = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug(ex);
                    }
                    return true;
                });
                // This is reached only after the task from StartBackgroundTask has been awaited.
                if (!written)
                {
                    return null;
                }
                return csvFile.Path;
            }
            finally
            {
                csvFileLock.Release();
            }
        }

		private static async Task WriteContentsToCSVFile(NewCSVModel csvModel)
        {
            // All content is built in memory and written with a single WriteAllTextAsync call.
            var sb = new StringBuilder();

            // title
            sb.Append(csvModel.Title + NewLine);

            // descriptions as key/value rows
            foreach(var pair in csvModel.Descriptions)
            {
                // A pair Sensor and S1 becomes the line Sensor,S1 followed by the carriage return.
                sb.Append(pair.Key + CsvSeperator + pair.Value + NewLine);
            }

            // column headers
            sb.Append(csvModel.DataHeader + NewLine);

            // data records
            foreach (var record in csvModel.DataRecords)
            {
                // Records, like the header and footers, are written exactly as given, so callers
                // pass each one already comma-joined.
                sb.Append(record + NewLine);
            }

            // footers
            foreach (var footer in csvModel.Footers)
            {
                sb.Append(footer + NewLine);
            }
            // An extra carriage return after the last footer leaves a blank final line.
            sb.Append(NewLine);

            await csvFile.WriteAllTextAsync(sb.ToString());
        }
    }

    public class CSVModel
    {
        public CSVModel()
        {

        }
        public string ProjectName
        {
            get;
            set;
        }
        public string SectionName
        {
            get;
            set;
        }
        public string SensorName
        {
            get;
            set;
        }
        public string ProducerName
        {
            get;
            set;
        }
        public string PlantName
        {
            get;
            set;
        }
        public string ConcreteMixName
        {
            get;
            set;
        }
        public string Units
        {
            get;
            set;
        }
        public string MethodName
        {
            get;
            set;
        }
        public string A
        {
            get;
            set;
        }
        public string B
        {
            get;
            set;
        }
        public double Datum
        {
            get;
            set;
        }
		public double T
		{
			get;
			set;
		}
        public double Q
        {
			get;
			set;
		}
        public DateTime RecordTime
        {
            get;
            set;
        }

        public DateTime PouringTime
        {
            get;
            set;
        }
        public string Strength
        {
            get;
            set;
        }
        public string Maturity
        {
            get;
            set;
        }
        public System.Collections.Generic.List<float> Temperatures
        {
            get;
            set;
        }
        public System.Collections.Generic.List<float> MaturityData
        {
            get;
            set;
        }
        public System.Collections.Generic.List<float> StrengthData
        {
            get;
            set;
        }

		public string FirmwareVersion
		{
            get;
            set;
        }

		public string HardwareVersion
		{
            get;
            set;
        }

		public string SensorModel
		{
			get;
			set;
		}

        public int LogInterval
		{
			get;
			set;
		}
    }

    /// <summary>
    /// Holds the report content in the order that WriteContentsToCSVFile writes it.
    /// </summary>
    public class NewCSVModel
    {
		public string Title
        {
            get;
            set;
        }

        /// <summary>
        /// Each pair becomes one key,value line between the title and the header, and dictionary
        /// order decides the line order.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> Descriptions

        {
            get;
			set;
        }

		public string DataHeader
        {
            get;
            set;
        }

		public System.Collections.Generic.IList<string> DataRecords
        {
            get;
            set;
        }

		/// <summary>
		/// Each footer becomes its own line after the data records.
		/// </summary>
		public System.Collections.Generic.IList<string> Footers
        {
            get;
            set;
        }
    }
}
