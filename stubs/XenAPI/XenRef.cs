// Stand-in for the XenServer SDK's XenAPI.XenRef<T>: a reference to an object on the host.
namespace XenAPI
{
    public class XenRef<T>
    {
        public XenRef(string opaqueRef)
        {
            opaque_ref = opaqueRef;
        }

        public string opaque_ref { get; }
    }
}
