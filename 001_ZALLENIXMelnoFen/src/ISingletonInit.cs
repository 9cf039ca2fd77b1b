/*
 * Contract to initialize an instance from a given Assembly and report whether that has been done.
 */
using System.Reflection;

namespace ZALLENIX.MelnoFen
{
    public interface ISingletonInit
    {
        void InitInstance(Assembly callingAssembly);

        bool IsInitialized { get; }
    }
}
