// Stand-in for the ArduinoUploader library's IArduinoUploaderLogger: what the uploader tells while it
// works, its messages by level and (in the program's build of the library) its state.
using System;

namespace ArduinoUploader
{
    public interface IArduinoUploaderLogger
    {
        void Error(string message, Exception exception);
        void Warn(string message);
        void Info(string message);
        void Debug(string message);
        void Trace(string message);
        void SetState(State state);
    }
}
