// Stand-in for the XenServer SDK's XenAPI.VBD and for the XenServer host's VBD records, which it keeps in the
// JSON file named by the environment variable XENAPI_STANDIN_DB: a map from each VBD's opaque ref to its record.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace XenAPI
{
    public enum vbd_type { CD, Disk, Floppy }

    public class VBD
    {
        public string opaque_ref { get; set; }

        /// <summary>
        /// Unlike the SDK, which fails with a UUID_INVALID error for an unknown uuid, this stub
        /// returns a reference to OpaqueRef:NULL.
        /// </summary>
        public static XenRef<VBD> get_by_uuid(Session session, string _uuid)
        {
            foreach (KeyValuePair<string, JsonNode> record in ReadDatabase())
            {
                if ((string)record.Value["uuid"] == _uuid)
                    return new XenRef<VBD>(record.Key);
            }
            return new XenRef<VBD>("OpaqueRef:NULL");
        }

        public static void set_other_config(Session session, string _vbd, Dictionary<string, string> _other_config)
        {
            SetField(_vbd, "other_config", JsonSerializer.SerializeToNode(_other_config));
        }

        public static void set_qos_algorithm_params(Session session, string _vbd, Dictionary<string, string> _algorithm_params)
        {
            SetField(_vbd, "qos_algorithm_params", JsonSerializer.SerializeToNode(_algorithm_params));
        }

        public static void set_qos_algorithm_type(Session session, string _vbd, string _algorithm_type)
        {
            SetField(_vbd, "qos_algorithm_type", _algorithm_type);
        }

        public static void set_type(Session session, string _vbd, vbd_type _type)
        {
            SetField(_vbd, "type", _type.ToString());
        }

        public static void set_unpluggable(Session session, string _vbd, bool _unpluggable)
        {
            SetField(_vbd, "unpluggable", _unpluggable);
        }

        private static string DatabasePath => Environment.GetEnvironmentVariable("XENAPI_STANDIN_DB");

        private static JsonObject ReadDatabase()
        {
            return JsonNode.Parse(File.ReadAllText(DatabasePath)).AsObject();
        }

        /// <summary>
        /// Every setter here ignores its session argument and changes the record in the JSON file
        /// rather than on a host.
        /// </summary>
        private static void SetField(string _vbd, string field, JsonNode value)
        {
            JsonObject database = ReadDatabase();
            if (!(database[_vbd] is JsonObject record))
                throw new Exception(String.Format("The host has no VBD {0}", _vbd));
            record[field] = value;
            File.WriteAllText(DatabasePath, database.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
