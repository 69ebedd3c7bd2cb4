// Stand-in support shared by every stand-in in stubs/: it records what a stand-in was asked (and prints it as one
// line), and holds the one queue of answers that dialogs (Acr.UserDialogs and Xamarin.Forms' DisplayAlert,
// DisplayActionSheet, DisplayPromptAsync) take from. With no answer queued a dialog answers cancel/negative and a
// prompt answers null.
namespace StandIns
{
    using System;
    using System.Collections.Generic;

    public static class StandIn
    {
        static readonly List<string> records = new List<string>();
        static readonly Queue<object> answers = new Queue<object>();

        /// <summary>The program's data folder (set by the head); stand-ins that keep files keep them here.</summary>
        public static string DataFolder { get; set; } = System.IO.Path.GetTempPath();

        /// <summary>Lines recorded so far, oldest first.</summary>
        public static List<string> Records { get { lock (records) return new List<string>(records); } }

        public static void Record(string line)
        {
            lock (records) records.Add(line);
            Console.WriteLine("[stand-in] " + line);
        }

        /// <summary>Queues answers for the next dialogs: bool for alerts/confirms, string for action sheets and prompts.</summary>
        public static void Answer(params object[] values)
        {
            lock (answers) foreach (var v in values) answers.Enqueue(v);
        }

        /// <summary>The next queued answer, or null when none is queued.</summary>
        public static object NextAnswer()
        {
            lock (answers) return answers.Count > 0 ? answers.Dequeue() : null;
        }

        public static void Reset()
        {
            lock (records) records.Clear();
            lock (answers) answers.Clear();
        }
    }
}
