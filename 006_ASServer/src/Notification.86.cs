using System;
using System.Diagnostics;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AlriDor.AS.ASClasses;
using AlriDor.Data;

namespace ASServer
{
    public class N086_PruchodySalto : Notification
    {

        public N086_PruchodySalto()
        {
            Priorita = 4;
            IsSystemNotif = false;
            CilMazani = 33; //proces mazání sm_out/elog
        }
        /// <summary>
        /// Kód info depeše dané notifikace
        /// </summary>
        public override Objects.ENotifikaceInfoKod KodInfo
        {
            get
            {
                return Objects.ENotifikaceInfoKod.N086PruchodySalto;
            }
        }

        /// <summary>
        /// Název typu notifikace
        /// </summary>
        public override string NazevTypu
        {
            get
            {
                return "Import průchodů Salto";
            }
        }

        /// <summary>
        /// Vytvoří notifikaci a nastaví ji jako aktuální.
        /// </summary>
        public override void Prepare()
        {
        }

        /// <summary>
        /// Provede náhled na data, která se vypustí do procesu.
        /// </summary>
        public override void Process()
        {
            //port pro Server Salto
            int port;
            if (!Int32.TryParse(DataInfo.TaskParameters.Specifikum01, out port))
                throw new ASException(this, "Neplatný port.");
            SaltoAsynchronousSocketListener.Port = port;

            //Cíl=>Kód v TEXTINFO: příchod
            int kodPrichod;
            if (!Int32.TryParse(DataInfo.TaskParameters.Specifikum02, out kodPrichod))
                throw new ASException(this, "Neplatný kód příchodu.");
            SaltoZprac.KodPrichod = kodPrichod;

            //Cíl=>Kód v TEXTINFO: odchod
            int kodOdchod;
            if (!Int32.TryParse(DataInfo.TaskParameters.Specifikum03, out kodOdchod))
                throw new ASException(this, "Neplatný kód odchodu.");
            SaltoZprac.KodOdchod = kodOdchod;

            //délka fronty
            int fronta;
            if (!Int32.TryParse(DataInfo.TaskParameters.Specifikum04, out fronta))
                throw new ASException(this, "Neplatná délka fronty.");
            SaltoAsynchronousSocketListener.MaxFronta = fronta;

            if (String.IsNullOrEmpty(DataInfo.TaskParameters.Specifikum05))
                SaltoZprac.USERGPF4Accepted = "ZAM";
            else
                SaltoZprac.USERGPF4Accepted = DataInfo.TaskParameters.Specifikum05;

            SaltoZprac.VariantaDochazky = DataInfo.TaskParameters.Specifikum06;

            ASAudit.Write(Kod, string.Format("Parametry úlohy - Port:{0}, kód příchodu:{1}, kód odchodu:{2}, fronta:{3}", port, kodPrichod, kodOdchod, fronta));

                        

            try
            {
                ASAudit.Write(Kod, "Před spuštěním posluchače: SaltoAsynchronousSocketListener.StartListening2()");
                SaltoAsynchronousSocketListener.StartListening2();
                ASAudit.Write(Kod, "Spuštěn posluchač: SaltoAsynchronousSocketListener.StartListening2()");
            }
            catch (Exception x)
            {
                ASAudit.Write(this, "Došlo k chybě při čtení průchodů z docházky: " + x.Message.ToString());
                throw;
            }
        }
    }

    // State object for reading client data asynchronously  
    public class StateObject
    {
        // Client  socket.  
        public Socket workSocket = null;
        // Size of receive buffer.  
        public const int BufferSize = 1024;
        // Receive buffer.  
        public byte[] buffer = new byte[BufferSize];
        // Received data string.  
        public StringBuilder sb = new StringBuilder();
    }

    public class SaltoAsynchronousSocketListener
    {
        // Thread signal.  
        public static ManualResetEvent allDone = new ManualResetEvent(false);

        public static int Port { get; set; }

        public static int MaxFronta { get; set; }

        public static void StartListening2()
        {
            IPAddress ipAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0];

            TcpListener server = null;

            try
            {
                //Spusti listner
                server = new TcpListener(ipAddress, Port);
                server.Start();

                //Loguje spusteni posluchace
                N086_PruchodySalto n = new N086_PruchodySalto();
                n.SaveInfo($"Spuštění posluchače na portu {Port}.");

                //Bytes Receved
                Byte[] bytes = new Byte[100000];
                string data = null;

                bool sendResponce = Convert.ToBoolean(ConfigurationManager.AppSettings.Get("N086_SendDataToClient") ?? "false");

                // Enter the listening loop.
                while (true)
                {
                    //Cekam nega TcpClient
                    TcpClient client = server.AcceptTcpClient();

                    data = null;

                    // Get a stream object for reading and writing 
                    NetworkStream stream = client.GetStream();

                    int i;

                    // Dokola ctu data
                    while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
                    {
                        // Prekladam bytes na string
                        data = System.Text.Encoding.ASCII.GetString(bytes, 0, i);

                        //Zpracuji data
                        SaltoZprac salto = new SaltoZprac(data?.Trim());
                        salto.Zpracuj();

                        if (sendResponce)
                        {
                            try
                            {
                                // Potvrzeni prijmu zpravy
                                byte[] responce = System.Text.Encoding.ASCII.GetBytes(data);
                                stream.Write(responce, 0, responce.Length);
                            }
                            catch (Exception ex)
                            {
                                ASAudit.Write(86, "Došlo k chybě při odeslání clientovi: " + ex.Message.ToString(), aIsErr: true);
                                throw;
                            }
                        }
                    }
                   
                    // Shutdown and end connection
                    client.Close();
                }

            }
            catch (Exception ex)
            {
                ASAudit.Write(86, "Došlo k chybě při zapnutí posluchače: " + ex.Message.ToString(), aIsErr: true);
                throw;
            }
            finally
            {
                server?.Stop();
            }
        }

        public static void AcceptCallback(IAsyncResult ar)
        {
            // Signal the main thread to continue.  
            allDone.Set();

            // Get the socket that handles the client request.  
            Socket listener = (Socket)ar.AsyncState;
            Socket handler = listener.EndAccept(ar);

            // Create the state object.  
            StateObject state = new StateObject();
            state.workSocket = handler;
            handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                new AsyncCallback(ReadCallback), state);
        }

        public static void ReadCallback(IAsyncResult ar)
        {
            string content = String.Empty;

            try
            {
                // Retrieve the state object and the handler socket  
                // from the asynchronous state object.  
                StateObject state = (StateObject)ar.AsyncState;
                Socket handler = state.workSocket;

                // Read data from the client socket.   
                int bytesRead = handler.EndReceive(ar);

                if (bytesRead > 0)
                {
                    // There  might be more data, so store the data received so far.  
                    state.sb.Append(Encoding.ASCII.GetString(
                        state.buffer, 0, bytesRead));

                    // Check for end-of-file tag. If it is not there, read   
                    // more data.  
                    content = state.sb.ToString();
                    if (content.IndexOf("]") > -1)
                    {
                        // Zpracuji data
                        SaltoZprac salto = new SaltoZprac(content);
                        salto.Zpracuj();
                    }
                    else
                    {
                        // Not all data received. Get more.  
                        handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                        new AsyncCallback(ReadCallback), state);
                    }
                }
            }
            catch (ASException aex)
            {
                ASAudit.Write(new N086_PruchodySalto(), aex.Message.ToString());
            }
            catch (Exception ex)
            {
                ASException asex = new ASException(new N086_PruchodySalto(), "Došlo k chybě při čtené průchodu: " + ex.Message.ToString());
            }

        }
    }

}
