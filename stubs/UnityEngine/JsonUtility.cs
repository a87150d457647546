// Stand-in for the Unity engine's JsonUtility: reads JSON into the public fields of a
// serializable class.
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json); }
    }
}
