/*
 * Holds one adapter's description and serial as reported by enumeration, plus two public flags
 * that callers set; ToString returns the serial, which is what list controls display.
 */
namespace Calderix.Communication
{
    public class FtdiAdapterInfo
    {
        string description;
        string serial;
        public bool Active;
        public bool Selected;

        public FtdiAdapterInfo(string description, string serial)
        {
            this.description = description;
            this.serial = serial;
        }

        public string Description
        {
            get { return description; }
        }

        public string Serial
        {
            get { return serial; }
        }

        public override string ToString()
        {
            return Serial;
        }
    }
}
