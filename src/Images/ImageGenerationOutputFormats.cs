/*
 * Three output format choices for image generation: Url, Base64, None.
 */
namespace Westwind.AI.Images;

public enum ImageGenerationOutputFormats
{
    Url,
    Base64,
    None
}
