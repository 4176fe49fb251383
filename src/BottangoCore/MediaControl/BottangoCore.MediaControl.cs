// The namespace of the program's media control. SerialCommsManager.cs and
// SerialControllerMetaData.cs import it; none of the types the build holds so far lives in it, so
// it is declared here to exist.
namespace BottangoCore.MediaControl
{
}
