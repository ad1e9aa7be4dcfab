// Stand-in for the App42 (ShepHertz) SDK types the game's scripts name: User, and Storage with its
// nested JSONDocument. The scripts only name them, in signatures; they carry nothing.
namespace com.shephertz.app42.paas.sdk.csharp.user
{
    public class User
    {
    }
}

namespace com.shephertz.app42.paas.sdk.csharp.storage
{
    public class Storage
    {
        public class JSONDocument
        {
        }
    }
}
