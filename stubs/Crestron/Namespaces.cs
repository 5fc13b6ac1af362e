// Stands in for the Crestron SIMPL# SDK: namespaces that the files import and take nothing from.
namespace Crestron.SimplSharp.CrestronIO
{
    internal class NamespaceMarker { }
}

namespace Crestron.SimplSharp.Ssl
{
    internal class NamespaceMarker { }
}

namespace Crestron.SimplSharp.WebScripting
{
    internal class NamespaceMarker { }
}

namespace Crestron.SimplSharpPro
{
    internal class NamespaceMarker { }
}

namespace Crestron.SimplSharpPro.CrestronThread
{
    internal class NamespaceMarker { }
}
