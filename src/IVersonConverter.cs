/*
 * A chained JSON upgrade step that converts to the next version and returns the next converter.
 */
using Newtonsoft.Json.Linq;

public interface IVersonConverter
{
    ProjectHolder UpconvertRecursive(JObject jObject);
    void ConvertToNext(JObject jObject);

    IVersonConverter GetNextConverter();
}
