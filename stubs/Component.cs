// Stand-in for the component contract of the BrariVan! Framework, which is not part of this source.
namespace BrariVan.Framework.Component
{
    /// <summary>
    /// A component that a host exposes remotely.
    /// </summary>
    public interface IRemoteServer
    {
        void Start();

        void Stop();
    }
}
