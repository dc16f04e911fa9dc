// Stand-in for the host framework's SensitiveString (the framework itself can't be had here): a
// string that XmlSerializer writes as its plain text.
using System.Xml.Serialization;

namespace CloudStairsFramework.Domain.Data
{
    public class SensitiveString
    {
        public SensitiveString() { }

        SensitiveString(string value)
        {
            Value = value;
        }

        [XmlText]
        public string Value { get; set; } = "";

        public static explicit operator SensitiveString(string value) => new SensitiveString(value);

        public override string ToString() => Value;
    }
}
