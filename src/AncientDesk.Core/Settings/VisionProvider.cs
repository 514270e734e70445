/*
 * Cloud vision providers to choose from; None, being zero, is the default.
 */
namespace AncientDesk.Core.Settings;

public enum VisionProvider
{
    None = 0,
    Claude,
    OpenAI
}
