// Stand-in for packages named only in using directives: each namespace with one internal placeholder type.
namespace DarkTonic.MasterAudio { internal class NamespacePlaceholder { } }
namespace Chronos { internal class NamespacePlaceholder { } }
namespace PX.Prefabs.Page.Fancy { internal class NamespacePlaceholder { } }
namespace Braremex { internal class NamespacePlaceholder { } }
namespace LibTessDotNet { internal class NamespacePlaceholder { } }
namespace Ferr { internal class NamespacePlaceholder { } }
