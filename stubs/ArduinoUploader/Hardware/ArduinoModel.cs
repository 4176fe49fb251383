// Stand-in for the ArduinoUploader library's ArduinoModel (namespace ArduinoUploader.Hardware): the
// boards it uploads to. UnoClone is the program's own build of the library's.
namespace ArduinoUploader.Hardware
{
    public enum ArduinoModel
    {
        Leonardo,
        Mega2560,
        UnoR3,
        UnoClone,
    }
}
