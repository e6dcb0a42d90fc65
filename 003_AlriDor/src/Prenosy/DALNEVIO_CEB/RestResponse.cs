namespace AlriDor.Prenosy.DALNEVIO_CEB
{
    /// <summary>
    /// JSON answer of the CEB file upload (issue 6): the id the server gives the uploaded file,
    /// its status and the address it keeps it under. CEBManager reads it after each upload.
    /// </summary>
    public class RestResponse
    {
        public string NewFileId { get; set; }
        public int? Status { get; set; }
        public string ExtFileUrl { get; set; }
    }
}
