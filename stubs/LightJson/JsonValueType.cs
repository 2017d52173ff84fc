// Stand-in for LightJson.JsonValueType (LightJson library): the kind of value a JsonValue holds.
namespace LightJson
{
    public enum JsonValueType
    {
        Null = 0,
        Boolean,
        Number,
        String,
        Object,
        Array
    }
}
