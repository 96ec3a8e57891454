/*
 * Plain data holder for three address bytes and a page count, all zero by default.
 */
namespace CalbeRel.Transmitters
{
    public class ErasePlanLine
    {
        public byte addressU = 0;
        public byte addressH = 0;
        public byte addressL = 0;

        public byte numPages = 0;
    }
}
