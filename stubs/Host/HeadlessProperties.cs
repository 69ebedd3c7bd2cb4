// Stands in for the Android platform's Application.Properties store (IDeserializer): kept in a file when one is given,
// so values survive a restart, else in memory until the next HeadlessForms.Init.
namespace StandIns.Host
{
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    using Xamarin.Forms.Internals;

    class HeadlessProperties : IDeserializer
    {
        readonly string file;
        Dictionary<string, object> memory = new Dictionary<string, object>();

        public HeadlessProperties(string file) => this.file = file;

        static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var values = new Dictionary<string, object>(memory);
            if (file != null && File.Exists(file))
                using (var stream = File.OpenRead(file))
                    values = (Dictionary<string, object>)Serializer.ReadObject(stream);
            return Task.FromResult<IDictionary<string, object>>(values);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var values = new Dictionary<string, object>(properties);
            if (file == null)
                memory = values;
            else
                using (var stream = File.Create(file))
                    Serializer.WriteObject(stream, values);
            return Task.CompletedTask;
        }
    }
}
