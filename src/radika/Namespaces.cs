// Namespaces that files of this program name in using directives but that hold no types.
// They are declared here, in the program's own assembly, because an empty namespace is not
// visible from another assembly.
namespace DorteRa.Net { }
namespace DorteRa.Xml { }
namespace DorteRa.Rss { }
namespace DorteRa.Drawing { }
namespace DorteRa.Tools { }
namespace DorteRa.Win32 { }
namespace DorteRa.FileSystem { }
namespace DorteRa.Extensions { }
namespace DorteRa.AAC { }
namespace DorteRa.RadikoClient.Menu { }
namespace lib.Web.JsonApi { }
namespace radika.Sound { }
