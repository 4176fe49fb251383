// Stand-in for the state that the program's build of the ArduinoUploader library reports through its
// logger while it uploads.
namespace ArduinoUploader
{
    public enum State
    {
        Uploading,
        UploadComplete,
        UploadFailed,
    }
}
