/*
 * The request verbs; NetworkPerformer sends anything but POST as GET.
 */
namespace JalvaRo.Network
{
    internal enum HTTPMethod { GET, POST }
}
