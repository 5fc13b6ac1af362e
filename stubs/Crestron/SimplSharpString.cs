// Stands in for the Crestron SIMPL# SDK: the string that SIMPL+ hands to and takes from SIMPL#.
namespace Crestron.SimplSharp
{
    public class SimplSharpString
    {
        private readonly string _value;

        public SimplSharpString(string value)
        {
            _value = value;
        }

        public static implicit operator SimplSharpString(string value)
        {
            return new SimplSharpString(value);
        }

        public override string ToString()
        {
            return _value;
        }
    }
}
