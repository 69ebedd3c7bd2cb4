/*
 * What a sensor report PDF holds: its title, the app's name, the description and result rows,
 * and the images of the profile and the three charts.
 */
namespace Core.Utility.PDF
{
    using System.Collections.Generic;
    using System.IO;

    public class PdfModel
    {
        public string Title { get; set; }

        public string AppName { get; set; }

        public Dictionary<string, string> Description { get; set; }

        public Dictionary<string, string> TestResult { get; set; }

        public Stream ProfileImageStream { get; set; }

        public Stream TemperatureImageStream { get; set; }

        public Stream MaturityImageStream { get; set; }

        public Stream StrengthImageStream { get; set; }
    }
}
