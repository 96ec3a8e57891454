/*
 * Builds a text message from a generator memory number and a Helmholtz switch setting and sends it
 * as UTF-8 over the local named pipe "AutoCalPipe". It gives up without reporting if no server
 * connects within 2000 ms.
 */
using System;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;

namespace CalbeRel.Locators.I2
{
    public class AutoCalInterface
    {
        public static void setupRig(int genMemory, int helmSwitch)
        {
            // Values outside 1 to 8 are sent as 0, so setupRig(3, 12) sends "FG=3,SW=0".
            if (genMemory<1 || genMemory>8){genMemory=0;}
            if (helmSwitch<1 || helmSwitch>8){helmSwitch=0;}
            string pipeMsg = string.Format("FG={0},SW={1}", genMemory, helmSwitch);
            sendPipeMessage(pipeMsg);
        }

        static void sendPipeMessage(string message)
        {
            NamedPipeClientStream client = new NamedPipeClientStream(".",
                "AutoCalPipe", PipeDirection.InOut, PipeOptions.None,
                TokenImpersonationLevel.Impersonation);

            try {
                client.Connect(2000);
            } catch (Exception) {
                return;
            }
            byte[] messageBuffer = System.Text.Encoding.UTF8.GetBytes(message);
            try
            {
                client.Write(messageBuffer, 0, messageBuffer.Length);
                client.Flush();
            }
            catch
            {
            }
            client.Close();
        }
    }
}
