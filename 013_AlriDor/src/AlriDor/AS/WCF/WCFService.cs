/*
 * Exposes the application server's operations to signed-in clients. LogIn and Disconnect hand
 * their arguments straight to AsLoggerService. The data operations first call _Check, which
 * rejects a credential that is null or refused by AsLoggerService.CheckAsCredential.
 * SynchronizedResult runs client-supplied SQL in one of three modes and reports success or the
 * exception message in an OutputResult rather than throwing. GetE_params maps e_param rows through
 * _Value and _Text, which tolerate missing columns and database nulls. Several operations always
 * throw NotSupportedException with one shared message, and the test members take no credential.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using AlriDor.AS.ASClasses;
using AlriDor.Data;
using Newtonsoft.Json;

namespace AlriDor.AS.WCF
{
    /// <summary>
    /// The application server's own service (IWCFService), opened by AsWinService when one of the
    /// features 7, 8 or 9 is released. Clients sign in with LogIn and pass the AsCredential they
    /// get to the other calls.
    /// </summary>
    public class WCFService : IWCFService
    {
        /// <summary>Seconds of inactivity after which a signed-in client is disconnected.</summary>
        private const long _timeOffsetToDisconnect = 3600;

        /// <summary>
        /// Every operation unavailable in this installation throws with this one text.
        /// </summary>
        private const string _notInThisProduct = "Data pro tuto operaci nejsou v této instalaci aplikačního serveru k dispozici.";

        /// <summary>The payslip PDF kept in archiv_vl_blob under the payslip id.</summary>
        public static byte[] ExecuteScalarBlobVl(int aIdVl)
        {
            return AlriDor.Obecne.BlobToPdf.VyplatniListek(aIdVl);
        }

        public AsCredential LogIn(string pMachineName, int pMachineProcId, string pUserName, string pDbConnectName, string pControllCheckFromUser, int pInstanceNumber)
        {
            return AsLoggerService.LogIn(pMachineName, pMachineProcId, pUserName, pDbConnectName, pControllCheckFromUser, pInstanceNumber);
        }

        public bool Disconnect(AsCredential pAsCredential)
        {
            // Unlike the data operations, Disconnect does not call _Check and passes the
            // credential's two fields on as they are.
            return AsLoggerService.Disconnect(pAsCredential.SmallCheckSum, pAsCredential.UserGuid);
        }

        public OutputResult SynchronizedResult(SqlHelper pHelper, AsCredential pAsCredential)
        {
            // _Check runs outside the try, so a refused credential reaches the caller as
            // AsCredentialException and not as an OutputResult.
            _Check(pAsCredential);
            OutputResult result = new OutputResult();
            try
            {
                switch (pHelper.OutputType)
                {
                    case SqlHelper.SqlCommandType.Scalar:
                        // A null result leaves SimpleValue null, while DBNull becomes an empty
                        // string.
                        result.SimpleValue = SqlPrikaz.ExecuteScalar(pHelper.SqlPrikaz)?.ToString();
                        break;
                    case SqlHelper.SqlCommandType.Reader:
                        // Json.NET writes a DataTable as an array of objects keyed by column name,
                        // e.g. [{"id":1}].
                        result.JsonValue = JsonConvert.SerializeObject(SqlPrikaz.ExecuteCommand(pHelper.SqlPrikaz));
                        break;
                    case SqlHelper.SqlCommandType.NonQuery:
                        // The affected row count as text, e.g. "3".
                        result.SimpleValue = SqlPrikaz.ExecuteNonQuery(pHelper.SqlPrikaz).ToString();
                        break;
                    default:
                        // This is caught below, so an unknown type comes back as a Code Exception
                        // result carrying this message.
                        throw new ArgumentException("Neznámý typ SQL příkazu: " + pHelper.OutputType);
                }
                result.Code = OutputResult.ResultCode.Successfull;
                result.IsSuccessFull = true;
            }
            catch (Exception ex)
            {
                // Only the constructor runs. The instance is not thrown, so the method still
                // returns a result.
                new AsServerException(ex);
                result.Code = OutputResult.ResultCode.Exception;
                result.IsSuccessFull = false;
                // The message shares SimpleValue with scalar results, so Code or IsSuccessFull
                // tells the caller which one it holds.
                result.SimpleValue = ex.Message;
            }
            return result;
        }

        public List<EParam> GetE_params(AsCredential pAsCredential)
        {
            _Check(pAsCredential);
            DataTable dt = SqlPrikaz.ExecuteCommand("SELECT * FROM e_param");
            // Text columns become null when missing or DBNull, and numbers fall back to 0.
            // Convert.ToInt16 throws OverflowException for a sysko outside the short range, e.g.
            // 40000.
            return dt.AsEnumerable().Select(r => new EParam
            {
                Polozka = _Text(r, "polozka"),
                Hodnota = _Text(r, "hodnota"),
                PlatiOd = _Text(r, "plati_od"),
                PlatiDo = _Text(r, "plati_do"),
                Uzivatel = _Text(r, "uzivatel"),
                Datum = _Text(r, "datum"),
                Sysko = Convert.ToInt16(_Value(r, "sysko") ?? 0),
                Skupina = Convert.ToDecimal(_Value(r, "skupina") ?? 0m),
                IdPodniku = Convert.ToInt32(_Value(r, "id_podniku") ?? 0)
            }).ToList();
        }

        public bool SendEmail(AsCredential pAsCredential)
        {
            throw new NotSupportedException(_notInThisProduct);
        }

        public bool SendEncryptedEmail(AsCredential pAsCredential)
        {
            throw new NotSupportedException(_notInThisProduct);
        }

        public bool PutNotificationToServer(AsCredential pAsCredential, NotificationWrapper pWrapper)
        {
            throw new NotSupportedException(_notInThisProduct);
        }

        public ExitRunMaP RunMaPInConsole(string pParams, AsCredential pAsCredential)
        {
            _Check(pAsCredential);
            // A new SpolecnaCast is made on each call, after the credential check.
            return new SpolecnaCast().RunMaP(pParams);
        }

        public List<KurzovniListek> GetKurzy(AsCredential pAsCredential, DateTime pDateTime)
        {
            throw new NotSupportedException(_notInThisProduct);
        }

        public List<KurzovniListek> GetAktualniKurzy(AsCredential pAsCredential)
        {
            // This passes today's local date to GetKurzy, which always throws, so this call throws
            // as well.
            return GetKurzy(pAsCredential, DateTime.Today);
        }

        public NakladovaTransakceMezd[] GetNakladoveTransakceMezd(int rok, int mesic)
        {
            // These three take no credential, so they throw before any check.
            throw new NotSupportedException(_notInThisProduct);
        }

        public PlatebniPrikazMzdovychTransakci[] GetPlatebniPrikazMzdovychTransakci(int rok, int mesic)
        {
            throw new NotSupportedException(_notInThisProduct);
        }

        public EvidencniUdajeZamestnancu[] GetEvidencniUdajeZamestnancu()
        {
            throw new NotSupportedException(_notInThisProduct);
        }

        public decimal TestDecimal()
        {
            return 1234567.891m;
        }

        public string TestDecimalToString()
        {
            // decimal.ToString uses the thread's current culture, so the result is "1234567,891"
            // where the decimal separator is a comma.
            return TestDecimal().ToString();
        }

        public string TestZakaznik()
        {
            return Zakaznik.GetCustomer();
        }

        public bool IsEnabled(string zak)
        {
            return Zakaznik.IsCurrent(zak);
        }

        public List<string> GetResources()
        {
            // Lists the names of the resources embedded in the assembly that contains ASFunkce.
            return typeof(ASFunkce).Assembly.GetManifestResourceNames().ToList();
        }

        private static void _Check(AsCredential pAsCredential)
        {
            // Inactivity is measured against _timeOffsetToDisconnect (3600 seconds).
            if (pAsCredential == null || !AsLoggerService.CheckAsCredential(pAsCredential.SmallCheckSum, pAsCredential.UserGuid, _timeOffsetToDisconnect))
            {
                throw new AsCredentialException();
            }
        }

        private static object _Value(DataRow aRow, string aColumn)
        {
            // Returns null both for a missing column and for DBNull, so callers can supply
            // defaults with ??.
            return aRow.Table.Columns.Contains(aColumn) && aRow[aColumn] != DBNull.Value ? aRow[aColumn] : null;
        }

        private static string _Text(DataRow aRow, string aColumn)
        {
            // Any column type is turned to text with ToString, e.g. a DateTime in the server
            // culture's format.
            return _Value(aRow, aColumn)?.ToString();
        }
    }
}
