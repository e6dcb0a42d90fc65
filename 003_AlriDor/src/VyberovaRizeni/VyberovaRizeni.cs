namespace AlriDor.VyberovaRizeni
{
    /// <summary>
    /// Selection procedures (výběrová řízení) for the open positions the portal offers.
    /// </summary>
    public class VyberovaRizeni
    {
        /// <summary>
        /// The portal address of an open position, by the id of its selection procedure.
        /// </summary>
        public static string VolnaPoziceBuildURL(int IdVR)
        {
            return "~/VyberovaRizeni/VolnaPozice.aspx?id_vr=" + IdVR;
        }
    }
}
