// The namespace of the program's platform services. HardwareLogMenu.cs imports it; none of the types
// the build holds so far lives in it, so it is declared here to exist.
namespace JalveVio.Core.Platform
{
}
