// Stand-in for Nancy: only what this project calls.
namespace Nancy
{
    public class DynamicDictionaryValue
    {
        public DynamicDictionaryValue(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public static implicit operator string(DynamicDictionaryValue dynamicValue)
        {
            return dynamicValue.Value?.ToString();
        }
    }
}
