/*
 * Submits a PDF for electronic signing to the Signi REST API, then later checks the contract's
 * state and downloads the signed file. SendPozadavek sets every signer to the sign role and adds
 * the configured proposer when no signer is marked as one. It merges people who share an e-mail
 * through AggregatePersonsByEmail, then has SignService serialize a Root contract description and
 * post it with the file as one multipart request. CheckAndGetSignedFile takes the returned
 * contract id, asks for the contract state, and fetches the file bytes only once that state is
 * completed. Each SignService reads its endpoint, API key, webhook base and proposer from
 * Parametry when it is constructed, and every HTTP call opens its own HttpClient.
 */
using AlriDor.Exceptions;
using AlriDor.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace AlriDor.Signi
{
    public class Signi
    {
        /// <summary>
        /// Returns the contract id that Signi assigns. It never returns null despite the nullable
        /// type, because a failed send is logged and thrown instead. The Signers list of p is
        /// changed in place, both by the role assignment and by AddProposer.
        /// </summary>
        public static int? SendPozadavek(PodpisovyPozadavek p)
        {
            // Every signer is overwritten to role sign and type citizen, whatever the caller set.
            // Only a proposer appended below gets approve and nature.
            p.Signers.ForEach(s =>
            {
                s.contract_role = "sign";
                s.person_type = "citizen";
            });

            SignService signService = new SignService();
            var people = p.Signers;
            // With no proposer among the signers, AddProposer either marks the signer whose e-mail
            // equals the configured proposer e-mail or appends a new proposer person.
            if (!people.Any(s => s.is_proposer))
            {
                signService.AddProposer(ref people);
            }
            // Merging runs after the proposer is added, so duplicate e-mails from the caller
            // collapse into one person. The merged list holds new Person objects rather than the
            // caller's.
            people = AggregatePersonsByEmail(people);

            // Passing false for lastSigner leaves lock_after_seal off. A null proposer means
            // CreateJson adds nobody beyond the merged list.
            string root = signService.CreateJson(p, false, null, people);
            ApiResponse result = signService.Send(p.File, p.FileName, root);
            if (result.Success)
            {
                // On success the response body is parsed as JSON and its contract_id value is cast
                // to int.
                return (int)JObject.Parse(result.Content)["contract_id"];
            }

            // The failure text comes from Send: either the body of a non-success response or the
            // joined exception messages.
            var ex = new Exception($"Při zpracování požadavku '{p.IdPozadavku}' podpisu dokumentu '{p.IdDokumentu} - {p.FileName}' došlo k chybě při předání Signi: {result.Content}");
            ex.LogProcess();
            throw ex;
        }

        /// <summary>
        /// Returns null and leaves ret null when contract_id is missing or not positive. Otherwise
        /// it returns the check result, and ret holds the downloaded bytes only when the check
        /// succeeded with state completed. A download failure escapes as the ApplicationException
        /// from DownloadFile.
        /// </summary>
        public static SigniContractCheckResult CheckAndGetSignedFile(int? contract_id, out byte[] ret)
        {
            SigniContractCheckResult contractCheck = null;
            ret = null;
            if (contract_id.HasValue && contract_id.Value > 0)
            {
                var signService = new SignService();
                // The async check is waited on synchronously. CheckContract awaits with
                // ConfigureAwait(false), so its continuations do not need the caller's context to
                // resume while this thread blocks.
                contractCheck = signService.CheckContract(contract_id.Value).GetAwaiter().GetResult();
                if (contractCheck.Success && contractCheck.IsSigned)
                {
                    // contractCheck.ContractId equals the id passed in, because CheckContract
                    // copies its argument into every result it returns.
                    ret = signService.DownloadFile(contractCheck.ContractId);
                }
            }
            return contractCheck;
        }

        /// <summary>
        /// Sloucne vstupni seznam osob tak, aby Signi obdrzelo kazdy e-mail pouze jednou.
        /// </summary>
        public static List<Person> AggregatePersonsByEmail(IEnumerable<Person> persons)
        {
            if (persons == null)
            {
                throw new ArgumentNullException(nameof(persons));
            }

            // Output order follows the first appearance of each e-mail. personsByEmail finds the
            // merged entry and positionsByEmail keeps its value-based position set; both are keyed
            // case-insensitively.
            var result = new List<Person>();
            var personsByEmail = new Dictionary<string, Person>(StringComparer.OrdinalIgnoreCase);
            var positionsByEmail = new Dictionary<string, HashSet<Positions>>(StringComparer.OrdinalIgnoreCase);

            foreach (var person in persons)
            {
                // Null entries are skipped silently. A person without an e-mail throws, so one
                // blank address fails the whole call.
                if (person == null)
                {
                    continue;
                }

                var email = person.email?.Trim();
                if (string.IsNullOrWhiteSpace(email))
                {
                    throw new ArgumentException("Každá osoba musí mít vyplněný e-mail.", nameof(persons));
                }

                if (!personsByEmail.TryGetValue(email, out var existingPerson))
                {
                    // The first occurrence is copied rather than reused, so later merging never
                    // changes the caller's Person objects. Positions start empty and are filled by
                    // the loop below.
                    existingPerson = new Person
                    {
                        is_proposer = person.is_proposer,
                        email = email,
                        phone = person.phone,
                        contract_role = person.contract_role,
                        first_name = person.first_name,
                        last_name = person.last_name,
                        person_type = person.person_type,
                        positions = new List<Positions>()
                    };

                    personsByEmail.Add(email, existingPerson);
                    result.Add(existingPerson);
                    positionsByEmail.Add(email, new HashSet<Positions>(new PositionsComparer()));
                }
                else
                {
                    // Later duplicates only fill blanks. The proposer flag is OR-ed, and phone and
                    // names come from the first occurrence that has them.
                    existingPerson.is_proposer |= person.is_proposer;

                    if (string.IsNullOrWhiteSpace(existingPerson.phone) && !string.IsNullOrWhiteSpace(person.phone))
                    {
                        existingPerson.phone = person.phone;
                    }

                    if (string.IsNullOrWhiteSpace(existingPerson.first_name) && !string.IsNullOrWhiteSpace(person.first_name))
                    {
                        existingPerson.first_name = person.first_name;
                    }

                    if (string.IsNullOrWhiteSpace(existingPerson.last_name) && !string.IsNullOrWhiteSpace(person.last_name))
                    {
                        existingPerson.last_name = person.last_name;
                    }

                    // approve wins over any other role regardless of order: roles sign then
                    // approve, or approve then sign, both end as approve. Any other role is taken
                    // only while the merged role is still blank.
                    if (string.Equals(person.contract_role, "approve", StringComparison.OrdinalIgnoreCase))
                    {
                        existingPerson.contract_role = "approve";
                    }
                    else if (string.IsNullOrWhiteSpace(existingPerson.contract_role) && !string.IsNullOrWhiteSpace(person.contract_role))
                    {
                        existingPerson.contract_role = person.contract_role;
                    }

                    // nature likewise wins over any other person type, whichever occurrence
                    // carries it.
                    if (string.Equals(person.person_type, "nature", StringComparison.OrdinalIgnoreCase))
                    {
                        existingPerson.person_type = "nature";
                    }
                    else if (string.IsNullOrWhiteSpace(existingPerson.person_type) && !string.IsNullOrWhiteSpace(person.person_type))
                    {
                        existingPerson.person_type = person.person_type;
                    }
                }

                // A person without positions still contributes to the merged fields above; only
                // position collection is skipped.
                if (person.positions == null)
                {
                    continue;
                }

                var seenPositions = positionsByEmail[email];
                foreach (var position in person.positions)
                {
                    if (position == null)
                    {
                        continue;
                    }

                    // Each position is copied, so the result shares no Positions objects with the
                    // input.
                    var normalizedPosition = new Positions
                    {
                        x = position.x,
                        y = position.y,
                        page = position.page,
                        anchor = position.anchor
                    };

                    // HashSet.Add returns false for a value already seen under this e-mail. Two
                    // entries each with x=10, y=20, page=1 and no anchor yield one position, while
                    // the same point with a different anchor stays separate.
                    if (seenPositions.Add(normalizedPosition))
                    {
                        existingPerson.positions.Add(normalizedPosition);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Compares positions by value. x, y and page are compared as nullable ints, where two
        /// nulls are equal, and anchor uses ordinal, case-sensitive comparison. Unlike e-mails,
        /// anchors that differ only in case are distinct.
        /// </summary>
        private sealed class PositionsComparer : IEqualityComparer<Positions>
        {
            public bool Equals(Positions left, Positions right)
            {
                if (ReferenceEquals(left, right))
                {
                    return true;
                }

                if (left == null || right == null)
                {
                    return false;
                }

                return left.x == right.x
                    && left.y == right.y
                    && left.page == right.page
                    && string.Equals(left.anchor, right.anchor, StringComparison.Ordinal);
            }

            public int GetHashCode(Positions position)
            {
                if (position == null)
                {
                    return 0;
                }

                // unchecked lets the 17/23 multiply-add wrap on overflow instead of throwing in a
                // checked build. A null coordinate contributes 0 through Nullable.GetHashCode,
                // consistent with Equals treating two nulls as equal.
                unchecked
                {
                    var hash = 17;
                    hash = hash * 23 + position.x.GetHashCode();
                    hash = hash * 23 + position.y.GetHashCode();
                    hash = hash * 23 + position.page.GetHashCode();
                    // The anchor hash uses the same ordinal comparison as Equals, so equal
                    // positions always hash alike.
                    hash = hash * 23 + (position.anchor == null ? 0 : StringComparer.Ordinal.GetHashCode(position.anchor));
                    return hash;
                }
            }
        }
    }

    /// <summary>
    /// Wraps the Signi HTTP calls, with configuration read once per instance. The constructor
    /// throws NoticeException when the proposer name has the wrong form.
    /// </summary>
    public class SignService
    {
        Configuration _configuration = new Configuration();

        public SignService()
        {
            _configuration.EndpointUrl = Parametry.PovinnyParametrCti<string>("SigniApiUrl");
            _configuration.ApiKey = Parametry.PovinnyParametrCti<string>("SigniApiKey");
            // The webhook base is read with ParametrCti rather than PovinnyParametrCti. When it is
            // blank, GetWebhookUrl falls back to the current request's host.
            _configuration.WebhookUrl = Parametry.ParametrCti("SigniWebhookBaseUrl");
            var proposerName = Parametry.PovinnyParametrCti<string>("SigniProposerName");
            // The name must be exactly two runs of non-whitespace separated by whitespace. 'Anna
            // Example' splits into first and last name, while a single word or three words fail
            // the match. The proposer e-mail is read only after a match.
            Regex rx = new Regex("^(?<firstName>\\S+)\\s+(?<lastName>\\S+)$");
            var match = rx.Match(proposerName);
            if (match.Success)
            {
                var firstName = match.Groups["firstName"].Value;
                var lastName = match.Groups["lastName"].Value;
                _configuration.ProposerFirstName = firstName;
                _configuration.ProposerLastName = lastName;
                _configuration.ProposerEmail = Parametry.PovinnyParametrCti<string>("SigniProposerEmail");
            }
            else
            {
                throw new NoticeException("Parameter SigniProposerName format is invalid. Expected format: 'FirstName LastName'");
            }
        }

        /// <summary>
        /// The list is changed in place. A person whose e-mail matches the configured proposer
        /// e-mail, ignoring case, only gets is_proposer set and keeps its role and type. Otherwise
        /// a new proposer is appended with role approve and type nature.
        /// </summary>
        public void AddProposer(ref System.Collections.Generic.List<Person> people)
        {
            var existingProposer = people.FirstOrDefault(
                p => String.Equals(p.email, _configuration.ProposerEmail, StringComparison.OrdinalIgnoreCase));

            if (existingProposer != null)
            {
                existingProposer.is_proposer = true;
                return;
            }

            var proposer = new Person()
            {
                email = _configuration.ProposerEmail,
                first_name = _configuration.ProposerFirstName,
                last_name = _configuration.ProposerLastName,
                is_proposer = true,
                contract_role = "approve",
                person_type = "nature"
            };
            people.Add(proposer);
        }

        /// <summary>
        /// Builds the JSON contract description. people is the passed signers list itself, so a
        /// non-null proposer is also appended to the caller's list. Root properties carry no
        /// JsonProperty attributes, so their C# names are the JSON names, and contract_id is
        /// serialized with its default 0.
        /// </summary>
        public string CreateJson(PodpisovyPozadavek pp, bool lastSigner, Person proposer, List<Person> signers)
        {
            // number carries the document id. file names the multipart part under which Send
            // attaches the PDF, so the two strings must stay equal.
            Root pozadavek = new Root
            {
                contract_name = pp.FileName,
                number = pp.IdDokumentu.ToString(),
                locale = "cs",
                settings = new Settings
                {
                    signing_order = "all_at_once",
                    autosign_proposers = "V Praze",
                    missing_positions = "append_to_end",
                    lock_after_seal = lastSigner
                },
                file = "uploaded_file_key",
                webhooks = new List<webhook>
                {
                    new webhook
                    {
                        // There is one webhook per final state (completed, rejected and expired),
                        // each carrying its state in the query string so the receiving endpoint
                        // can tell them apart.
                        state = "completed",
                        url = GetWebhookUrl("completed",pp)
                    },
                    new webhook
                    {
                        state = "rejected",
                        url = GetWebhookUrl("rejected",pp)
                    },
                    new webhook
                    {
                        state = "expired",
                        url = GetWebhookUrl("expired",pp)
                    }

                }
            };

            pozadavek.people = signers;
            if (proposer != null)
            {
                pozadavek.people.Add(proposer);
            }

            return JsonConvert.SerializeObject(pozadavek);
        }

        private string GetBaseUrl()
        {
            HttpRequest request = HttpContext.Current?.Request;
            if (request == null)
            {
                return "http://localhost";
            }

            string scheme = request.Url.Scheme;
            string host = request.Url.Host;
            int port = request.Url.Port;
            
            return scheme + "://" + host + (request.Url.IsDefaultPort ? "" : ":" + port.ToString());
        }

        public string GetWebhookUrl(string state, PodpisovyPozadavek pp)
        {
            var baseUrl = !string.IsNullOrWhiteSpace(_configuration.WebhookUrl)
                ? _configuration.WebhookUrl.TrimEnd('/')
                : GetBaseUrl();

            return baseUrl +
                    "/api/signi/ReceiveWebhook" +
                    "?source=signi" +
                    "&id_poz=" + HttpUtility.UrlEncode(pp.IdPozadavku.ToString()) +
                    "&id_dokumentu=" + HttpUtility.UrlEncode(pp.IdDokumentu.ToString()) +
                    "&state=" + HttpUtility.UrlEncode(state) +
                    "&db=" + HttpUtility.UrlEncode(Globals.DBName) +
                    "&sign=" + HttpUtility.UrlEncode(pp.SignMark) +
                    "&hash=" + GetHookhash(state, pp.IdPozadavku.ToString(), pp.IdDokumentu.ToString(), pp.SignMark);
        }

        /// <summary>
        /// Static and dependent only on its arguments and Globals.DBName, so the same hash can be
        /// rebuilt from an incoming webhook's query values. The fields, their order, the fixed
        /// separators and the salt all feed the SHA-512 input. Changing any of them changes every
        /// hash, so URLs already handed to Signi would no longer match.
        /// </summary>
        public static string GetHookhash(string state, string id_poz, string id_dokumentu, string sign)
        {
            return HashAndCrypto.GetHash(state + "*" + id_dokumentu + "~" + sign + "ěě" + Globals.DBName + "**SALT_PLACEHOLDER" + id_poz + "///", HashAndCrypto.HashType.SHA512);
        }

         
        /// <summary>
        /// Posts the PDF and the JSON as one multipart/form-data request. It never throws for HTTP
        /// or network failures: a non-success status returns Success false with the response body,
        /// and any exception returns Success false with its joined messages.
        /// </summary>
        public ApiResponse Send(byte[] documentBytes, string fileName, string jsonContent)
        {
            var jsonBytes = Encoding.UTF8.GetBytes(jsonContent);
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("x-api-key", _configuration.ApiKey);
                using (var multipart = new MultipartFormDataContent())
                {
                    var fileContent = new ByteArrayContent(documentBytes);
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
                    // The part name uploaded_file_key must equal Root.file as set in CreateJson.
                    multipart.Add(fileContent, "uploaded_file_key", fileName);

                    var jsonContentPart = new ByteArrayContent(jsonBytes);
                    jsonContentPart.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    // The JSON travels as a file part named data, with its own file name.
                    multipart.Add(jsonContentPart, "data", "json.json");

                    // EndpointUrl is appended directly here, so it must end with '/' for this path
                    // to join. The other calls trim a trailing slash and add their own.
                    string url = _configuration.EndpointUrl + "contract/?type=doc";

                    try
                    {

                        // The full JSON, including names, e-mails and webhook URLs with their
                        // hashes, is written to the diagnostics log.
                        Diagnostics.BraneVio.WriteLine($"Sending Signi request to '{url}' with json {jsonContent}");
                        using (var reqResult = client.PostAsync(url, multipart).GetAwaiter().GetResult())
                        {
                            Diagnostics.BraneVio.WriteLine($"Signi request send");
                            string res = reqResult.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                            Diagnostics.BraneVio.WriteLine($"Response from Signi: {res}");
                            return new ApiResponse
                            {
                                Success = reqResult.IsSuccessStatusCode,
                                Content = res
                            };
                        }
                    }
                    catch (Exception ex)
                    {
                        return new ApiResponse
                        {
                            Success = false,
                            Content = string.Join(", ", ex.GetMessages())
                        };
                    }
                }
            }
        }

        /// <summary>
        /// A non-positive id throws before the try block, so that exception reaches the caller.
        /// Every later failure (HTTP status, unreadable JSON, missing state or network error) comes
        /// back as a result with Success false and Error set.
        /// </summary>
        public async System.Threading.Tasks.Task<SigniContractCheckResult> CheckContract(int contractId)
        {
            if (contractId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(contractId), "Contract ID musí být větší než nula.");
            }

            var baseUrl = _configuration.EndpointUrl.TrimEnd('/');
            var url = $"{baseUrl}/contract/{contractId}";

            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    request.Headers.Add("x-api-key", _configuration.ApiKey);
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                    {
                        string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        if (!response.IsSuccessStatusCode)
                        {
                            return new SigniContractCheckResult
                            {
                                Success = false,
                                ContractId = contractId,
                                Error = $"Signi vrátilo HTTP {(int)response.StatusCode} {response.ReasonPhrase}: {responseContent}"
                            };
                        }

                        SigniContractDetailResponse detail;
                        try
                        {
                            detail = JsonConvert.DeserializeObject<SigniContractDetailResponse>(responseContent);
                        }
                        catch (JsonException ex)
                        {
                            return new SigniContractCheckResult
                            {
                                Success = false,
                                ContractId = contractId,
                                Error = "Signi vrátilo neočekávaný formát odpovědi: " + ex.Message
                            };
                        }

                        if (detail == null || string.IsNullOrWhiteSpace(detail.State))
                        {
                            return new SigniContractCheckResult
                            {
                                Success = false,
                                ContractId = contractId,
                                Error = "Odpověď Signi neobsahuje stav dokumentu."
                            };
                        }

                        // The state is trimmed and lower-cased, so ' Completed ' becomes
                        // 'completed', which IsSigned then recognises.
                        var normalizedState = detail.State.Trim().ToLowerInvariant();
                        Diagnostics.BraneVio.WriteLine($"Signi contract {contractId}: state = '{normalizedState}'");
                        return new SigniContractCheckResult
                        {
                            Success = true,
                            ContractId = contractId,
                            State = normalizedState
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Diagnostics.BraneVio.WriteLine($"Kontrola Signi kontraktu {contractId} selhala: " + string.Join(", ", ex.GetMessages()));
                return new SigniContractCheckResult
                {
                    Success = false,
                    ContractId = contractId,
                    Error = string.Join(", ", ex.GetMessages())
                };
            }
        }

        /// <summary>
        /// Returns the file bytes from the download path. Any failure, including the
        /// HttpRequestException raised for a non-success status, is rethrown as
        /// ApplicationException carrying the message and the inner exception.
        /// </summary>
        public byte[] DownloadFile(int contractId)
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("x-api-key", _configuration.ApiKey);

                var baseUrl = _configuration.EndpointUrl.TrimEnd('/');

                var url = $"{baseUrl}/contract/{contractId}/download";

                try
                {
                    var response = client.GetAsync(url).GetAwaiter().GetResult();

                    if (!response.IsSuccessStatusCode)
                    {
                        var error = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        throw new HttpRequestException($"Chyba při stahování souboru: {(int)response.StatusCode} {response.ReasonPhrase} - {error}");
                    }

                    return response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    throw new ApplicationException($"Nepodařilo se stáhnout soubor kontraktu ID {contractId}: {ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// Uses the same request path as CheckContract but returns the raw JSON body. On failure it
        /// throws ApplicationException instead of returning a result object.
        /// </summary>
        public string DownloadDetail(int contractId)
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("x-api-key", _configuration.ApiKey);

                var baseUrl = _configuration.EndpointUrl.TrimEnd('/');

                var url = $"{baseUrl}/contract/{contractId}";

                try
                {
                    var response = client.GetAsync(url).GetAwaiter().GetResult();

                    if (!response.IsSuccessStatusCode)
                    {
                        var error = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        throw new HttpRequestException($"Chyba při volání API: {(int)response.StatusCode} {response.ReasonPhrase} - {error}");
                    }

                    return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    throw new ApplicationException($"Nepodařilo se stáhnout detail kontraktu ID {contractId}: {ex.Message}", ex);
                }
            }
        }
    }

    /// <summary>
    /// Success mirrors the HTTP status, or is false after an exception. Content is the response
    /// body or the joined exception messages.
    /// </summary>
    public class ApiResponse
    {
        public bool Success { get; set; }
        public string Content { get; set; }
    }

    public class SigniContractCheckResult
    {
        public bool Success { get; set; }
        public int ContractId { get; set; }
        public string State { get; set; }
        /// <summary>
        /// True only for a successful check whose state is completed. CheckContract already
        /// lower-cases the state, and this comparison also ignores case.
        /// </summary>
        public bool IsSigned => Success && string.Equals(State, "completed", StringComparison.OrdinalIgnoreCase);
        public string Error { get; set; }
    }

    /// <summary>
    /// All detail fields are read as strings; CheckContract uses only State.
    /// </summary>
    internal class SigniContractDetailResponse
    {
        [JsonProperty("contract_id")]
        public string ContractId { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("modified")]
        public string Modified { get; set; }
    }

    /// <summary>
    /// The request passed to SendPozadavek. IdPozadavku, IdDokumentu and SignMark go into the
    /// webhook URL and its hash, IdDokumentu also becomes the contract number, and File and
    /// FileName are sent as the PDF part.
    /// </summary>
    public class PodpisovyPozadavek
    {
        public int IdPozadavku { get; set; }

        public int IdDokumentu { get; set; }

        public byte[] File { get; set; }

        public string FileName { get; set; }

        public string SignMark { get; set; }

        public int? Page { get; set; }

        public RectangleF? Position { get; set; }

        public List<Person> Signers { get; set; }
    }

    public class Configuration
    {
        public string EndpointUrl { get; set; }
        public string ApiKey { get; set; }
        public string WebhookUrl { get; set; }
        public string ProposerFirstName { get; set; }
        public string ProposerLastName { get; set; }
        public string ProposerEmail { get; set; }
    }

    /// <summary>
    /// Serialized by CreateJson into the data part of the multipart request.
    /// </summary>
    public class Root
    {
        public int contract_id { get; set; }
        public string contract_name { get; set; }
        public string number { get; set; }
        public string locale { get; set; }

        public Settings settings { get; set; }

        public List<Person> people { get; set; }
        public string file { get; set; }

        public List<webhook> webhooks { get; set; }
    }

    public class Settings
    {
        [JsonProperty("signing_order")]
        public string signing_order { get; set; }
        [JsonProperty("autosign_proposers")]
        public string autosign_proposers { get; set; }
        [JsonProperty("missing_positions")]
        public string missing_positions { get; set; }
        [JsonProperty("lock_after_seal")]
        public bool lock_after_seal { get; set; }
    }


    /// <summary>
    /// Used both for the input signers and for the merged output of AggregatePersonsByEmail, where
    /// email is the merge key.
    /// </summary>
    public class Person
    {
        [JsonProperty("is_proposer")]
        public bool is_proposer { get; set; }
        [JsonProperty("email")]
        public string email { get; set; }

        [JsonProperty("phone")]
        public string phone { get; set; }
        [JsonProperty("contract_role")]
        public string contract_role { get; set; }
        [JsonProperty("first_name")]
        public string first_name { get; set; }
        [JsonProperty("last_name")]
        public string last_name { get; set; }
        [JsonProperty("person_type")]
        public string person_type { get; set; }
        [JsonProperty("positions")]
        public List<Positions> positions { get; set; }
    }

    /// <summary>
    /// Coordinates and page are nullable, so null values take part in position equality and
    /// hashing.
    /// </summary>
    public class Positions
    {
        [JsonProperty("x")]
        public int? x { get; set; }
        [JsonProperty("y")]
        public int? y { get; set; }
        [JsonProperty("page")]
        public int? page { get; set; }
        [JsonProperty("anchor")]
        public string anchor { get; set; }
    }

    public class webhook
    {
        public string state { get; set; }
        public string url { get; set; }
    }
}
