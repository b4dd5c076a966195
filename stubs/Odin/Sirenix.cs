// Stand-in for the Odin serializer (Sirenix.Serialization), the members QuasaVex's reader calls: the data
// string names another mod's LandfallUnitDatabase asset among the loaded objects, and it is returned as the
// DataModule's Context.Blueprints; an unknown name gives nothing.
using System;
using System.Linq;
using UnityEngine;

namespace Sirenix.Serialization
{
    public enum BinaryData { Serization }

    public enum SerializationBackend { Binary }

    public class SerializationConfig { public bool LogErrors = true; }

    public class DeserializationContext
    {
        public SerializationBackend SerializationBackend { get; set; }
        public object Binder { get; set; }
        public SerializationConfig Config { get; set; } = new SerializationConfig();
    }

    public class DataModuleContext { public object Blueprints; }

    public class DataModule { public DataModuleContext Context; }

    public class BinaryDataReader
    {
        public DeserializationContext context = new DeserializationContext();

        public BinaryDataReader(string data, BinaryData format) { }

        public object ReadDataModuleUnity(object owner, Type type, object a, string data, BinaryData format, object b)
        {
            var asset = Resources.FindObjectsOfTypeAll(type).FirstOrDefault(o => o.name == data);
            return asset ? new DataModule { Context = new DataModuleContext { Blueprints = asset } } : null;
        }
    }
}
