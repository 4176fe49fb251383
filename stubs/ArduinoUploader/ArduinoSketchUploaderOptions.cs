// Stand-in for the ArduinoUploader library's ArduinoSketchUploaderOptions: what to upload, where, to
// which board.
using ArduinoUploader.Hardware;

namespace ArduinoUploader
{
    public class ArduinoSketchUploaderOptions
    {
        public string FileName { get; set; }
        public string PortName { get; set; }
        public ArduinoModel ArduinoModel { get; set; }
    }
}
