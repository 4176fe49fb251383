/// <summary>
/// Settings an axis hands its input provider for processing the raw input it reads.
/// </summary>
public interface IControlMapInputProviderProcessingConfig
{
}
