/*
 * Prefixes each message with its tag and a colon before passing it to LOG. E and W also add an
 * ERROR or WARNING marker and write through LOG.D.
 */
namespace TMM.FirmwareUpdate
{
    public class Log
    {
        public static void D(string TAG, string Msg)
        {

            LOG.D(TAG + ":" + Msg);
        }

        public static void I(string TAG, string Msg)
        {

            LOG.I(TAG + ":" + Msg);
        }

        public static void E(string TAG, string Msg)
        {

            LOG.D(TAG + ":ERROR:" + Msg);
        }

        public static void W(string TAG, string Msg)
        {

            LOG.D(TAG + ":WARNING:" + Msg);
        }

    }
}
