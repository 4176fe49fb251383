// The namespace of the project's saving and loading. BotMediaEffector.cs imports it; none of the
// types the build holds so far lives in it, so it is declared here to exist.
namespace JalveVio.Bottango.Serialization
{
}
