/*
 * Supported camera resolutions; each member's attribute holds pixel width then height, for example
 * 1280 by 720.
 */
namespace Tordavia.FCM.WebcamStream
{
    public enum Resolution
    {
        [ResolutionAttribute(1280, 720)]
        HD720P,
        [ResolutionAttribute(1280, 960)]
        HD960P,
        [ResolutionAttribute(1280, 1024)]
        ONE_DOT_THREE_MP,
        [ResolutionAttribute(1600, 1200)]
        TWO_MP,
        [ResolutionAttribute(1920, 1080)]
        HD1080P
    }
}
