/*
 * Five document format values, implicitly numbered 0 through 4 in declaration order.
 */
namespace Processing
{
    public enum DocumentFormat
    {
        Office2003,
        OpenXml,
        OpenDocument,
        Pdf,
        SolidWorks
    }
}
