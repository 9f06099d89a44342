/*
 * Defines twelve resource display kinds numbered implicitly from 0, Generic first.
 */
namespace RENMETIX
{
    public enum ResourceDisplaytype
    {
        Generic,
        Domain,
        Server,
        Share,
        File,
        Group,
        Network,
        Root,
        Shareadmin,
        Directory,
        Tree,
        Ndscontainer,
    }
}
