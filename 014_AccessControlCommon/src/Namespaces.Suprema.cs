// Namespaces the Suprema classes import (FaceStation: SOCK, SOCKbs; BioStation: Suprema.UFMatcher) and use no type
// of; a namespace exists only with a type in it.
namespace SOCK
{
    internal static class SockNamespace
    {
    }
}

namespace SOCKbs
{
    internal static class SockBsNamespace
    {
    }
}

namespace Suprema.UFMatcher
{
    internal static class UFMatcherNamespace
    {
    }
}
