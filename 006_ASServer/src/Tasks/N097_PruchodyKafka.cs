/*
 * Runs a long-lived Kafka consumer that reads card-passage records as JSON and inserts each one
 * into hr_pruchody through DefSestavyHrPruchody.InsertWelneTix. Process reads the broker, topic,
 * group and SSL settings from an XML file whose path is in task parameter Specifikum01. When the
 * WelnetixSKUprava attendance setting is on, it also loads the allowed absence and departure
 * codes. It then loops on Consume until the token is cancelled or an error is thrown. Each message
 * is committed after a successful insert; an insert, commit or consume failure ends the loop with
 * an ASException. Prepare is empty, and all the work happens in Process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Confluent.Kafka;
using Confluent.Kafka.SyncOverAsync;
using Confluent.SchemaRegistry;
using Confluent.SchemaRegistry.Serdes;
using AlriDor.AS.ASClasses;
using AlriDor.Dochazka;
using AlriDor.ZakSpec;
using Newtonsoft.Json.Linq;

namespace ASServer.Tasks
{
    public class N097_PruchodyKafka : Notification
    {
        public override Objects.ENotifikaceInfoKod KodInfo { get { return Objects.ENotifikaceInfoKod.N097PruchodyKafka; } }

        public override string NazevTypu { get { return "Import průchodů Kafka"; } }
        
        public N097_PruchodyKafka() : base()
        {
            OneTimeRunOnly = true;
        }

        public override void Prepare()
        {
            
        }

        public override void Process()
        {
            // This separate instance serves only as the subject of the audit entries written
            // during setup; the exceptions thrown from the loop use this instead.
            N097_PruchodyKafka task = new N097_PruchodyKafka();

            string message = string.Empty;

            bool isWelnetixNaRozlici = false;
            string povoleneKodyAbs = string.Empty;
            List<int> povoleneKodyOdchodu = new List<int>();

            // With the setting on, every message must carry a kod field, and the codes loaded here
            // go to each insert. With it off, kod stays null and the code list and string stay
            // empty.
            if (ParametryDochazky.WelnetixSKUprava)
            {
                string povoleneKody = AlriDor.Parametry.ParametrCti("PovoleneKodyProImport");
                string p = $",{povoleneKody},";
                isWelnetixNaRozlici = true;
                povoleneKodyAbs = ParametryDochazky.GetKodyAbsFromDbString();
                povoleneKodyOdchodu = new ParametryDochazky().GetKodyOdchodu();

            }

            #region Načtení parametrů úlohy
            ASAudit.Write(task, "Načítání parametrů úlohy PruchodyKafka");

            string configPath = DataInfo.TaskParameters.Specifikum01;
            // A missing or nonexistent path is logged and thrown before any Kafka object exists,
            // so the task fails without connecting.
            if (string.IsNullOrEmpty(configPath))
            {
                ASAudit.Write(task, "V ASeanceManageru není zadána cesta ke konfiguračnímu souboru");
                throw new Exception("V ASeanceManageru není zadána cesta ke konfiguračnímu souboru");
            }

            if (!File.Exists(configPath))
            {
                ASAudit.Write(task, "V ASeanceManageru je zadána neplatná cesta ke konfiguračnímu souboru:" +configPath );
                throw new Exception("V ASeanceManageru je zadána neplatná cesta ke konfiguračnímu souboru:" + configPath);
            }

            XmlDocument configDocument = new XmlDocument();

            try
            {
                configDocument.Load(configPath);
            }
            catch (Exception e)
            {
                ASAudit.Write(task, "Při načítání konfiguračnímu souboru " + configPath + " nastala chyba:" + e.Message);
                throw new Exception("Při načítání konfiguračnímu souboru " + configPath + " nastala chyba", e);
            }
            
            string BootstrapServers;
            string topicName;
            string GroupId;
            string ServerNameUsed;
            string SslCaLocation;
            string SslKeyLocation;
            string SslKeyPassword;
            string SslCertificateLocation;

            try
            {
                XmlElement elementConfig = configDocument.DocumentElement;

                // SelectSingleNode returns null for a missing element, and reading InnerText then
                // throws. The catch below wraps that error with the config path, but unlike the
                // load error above it writes no audit entry.
                BootstrapServers = elementConfig.SelectSingleNode("BootstrapServers").InnerText;
                topicName = elementConfig.SelectSingleNode("TopicName").InnerText;
                GroupId = elementConfig.SelectSingleNode("GroupId").InnerText;
                ServerNameUsed = elementConfig.SelectSingleNode("ServerNameUsed").InnerText;

                // The XPath starts with //, so it searches the whole document from its root and
                // takes the first add element whose name attribute equals ServerNameUsed.
                XmlNode xmlNodeServer = elementConfig.SelectSingleNode("Servers").SelectSingleNode("//add[@name='" + ServerNameUsed + "']");

                // If the server element or one of its attributes is missing, a
                // NullReferenceException is raised here and wrapped by the catch below.
                SslCaLocation = xmlNodeServer.Attributes["SslCaLocation"].Value;
                SslKeyLocation = xmlNodeServer.Attributes["SslKeyLocation"].Value;
                SslKeyPassword = xmlNodeServer.Attributes["SslKeyPassword"].Value;
                SslCertificateLocation = xmlNodeServer.Attributes["SslCertificateLocation"].Value;
            }
            catch (Exception e)
            {
                throw new Exception("Při načítání parametrů z konfiguračnímu souboru " + configPath + " nastala chyba", e);
            }

            
            // fromBeginning stays false here, so every message is committed explicitly and the
            // startup log shows the plain running text.
            bool fromBeginning = false;
            #endregion

            #region Kafka consumer config
            var schemaRegistryConfig = new SchemaRegistryConfig
            {
                // Note: you can specify more than one schema registry url using the
                // schema.registry.url property for redundancy (comma separated list).
                // The property name is not plural to follow the convention set by
                // the Java implementation.
                Url = "https://schema-registry.example"
            };
            // AutoOffsetReset Earliest applies only when the group has no committed offset; such a
            // group starts at the oldest message in the topic. Otherwise consumption resumes after
            // the last commit.
            var consumerConfig = new ConsumerConfig
            {
                BootstrapServers = BootstrapServers,
                GroupId = GroupId,
                SecurityProtocol = SecurityProtocol.Ssl,
				SslCaLocation=SslCaLocation,
				SslKeyLocation=SslKeyLocation,
				SslKeyPassword=SslKeyPassword,
				SslCertificateLocation=SslCertificateLocation,
                EnableAutoCommit = true,
                AutoOffsetReset = AutoOffsetReset.Earliest
            };
            #endregion

            ASAudit.Write(task, "Příprava spuštění úlohy PruchodyKafka s consumerConfig BootstrapServers:" + BootstrapServers + 
                ", GroupId:" + GroupId+ ", SslCaLocation:" + SslCaLocation + ", SslCertificateLocation:" + SslCertificateLocation
                );

            ASAudit.Write(task, "N097_PruchodyKafka consuming topic " + topicName);

            CancellationTokenSource cts = new CancellationTokenSource();

            // Setting e.Cancel keeps Ctrl+C from ending the process; cancelling the token makes
            // Consume throw OperationCanceledException, which the outer catch handles.
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                cts.Cancel();
            };

            ASAudit.Write(task, (fromBeginning) ? "N097_PruchodyKafka running...(from-beginning)" : "N097_PruchodyKafka running...");

            // The key and value are decoded from JSON; AsSyncOverAsync adapts the async
            // deserializers to the synchronous consumer. The error handler only logs, so errors
            // passed to it do not stop the loop.
            using (var consumer =
                   new ConsumerBuilder<string, JToken>(consumerConfig)
                       .SetKeyDeserializer(new JsonDeserializer<string>().AsSyncOverAsync())
                       .SetValueDeserializer(new JsonDeserializer<JToken>().AsSyncOverAsync())
                       .SetErrorHandler((_, e) => ASAudit.Write(task, "Došlo k chybě při vytváření ConsumerBuilder:" + e.Reason))
                       .Build())
            {
                consumer.Subscribe(topicName);
                try
                {
                    while (true)
                    {
                        try
                        {
                            // Consume blocks until a message arrives or the token is cancelled.
                            ConsumeResult<string, JToken> cr = consumer.Consume(cts.Token);

                            ASAudit.Write(97, $"Zpracovávám zprávu - hodnota: {cr.Message.Value}");
                            JToken value = cr.Message.Value;
                            int id = Convert.ToInt32(value["txnId"]);
                            // A field missing from the JSON makes the indexer return null, and
                            // ToString then throws. No catch here handles that exception, so it
                            // leaves Process, and the using block disposes the consumer.
                            string passageDateTime = value["passageDateTime"].ToString();
                            string employeeNumber = value["employeeNumber"].ToString();
                            string cardScanLocation = value["cardScanLocation"].ToString();
                            string firstName = value["firstName"].ToString();
                            string lastName = value["lastName"].ToString();
                            int cardNumber = Convert.ToInt32(value["cardNumber"]);

                            int? kod = null;
                            if(isWelnetixNaRozlici)
                                kod = Convert.ToInt32(value["kod"]);

                            // TryParse follows the current culture. When it fails, cas holds
                            // default(DateTime) and processing continues to the insert.
                            if (!DateTime.TryParse(passageDateTime, out DateTime cas))
                            {
                                new ASException(task, "Došlo k chybě při při konverzi položky passageDateTime:" + passageDateTime + " na DateTime");
                            }


                            try
                            {
                                DefSestavyHrPruchody.InsertWelneTix(id, cas, employeeNumber, cardScanLocation, firstName,
                                lastName, cardNumber, kod, povoleneKodyAbs, povoleneKodyOdchodu);
                            }
                            catch (Exception e)
                            {
                                // A failed insert ends the loop, and this message is not committed
                                // by the explicit Commit below.
                                throw new ASException(this, new Exception("Při insertu do tabulky hr_pruchody došlo k chybě",e));
                            }
                            

                            if (!fromBeginning)
                            {
                                try
                                {
                                    // Committing a ConsumeResult stores its offset plus one, so
                                    // after a restart the group resumes at the next message.
                                    consumer.Commit(cr);
                                }
                                catch (KafkaException e)
                                {
                                    throw new ASException(this, new Exception("commit error:",e));
                                }
                            }
                        }
                        catch (ConsumeException e)
                        {
                            // A ConsumeException is turned into an ASException, which ends the
                            // loop and the task.
                            throw new ASException(this, new Exception("consumer error:" + e.Error.Reason, e));
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Close leaves the consumer group before the using block disposes the
                    // consumer; the task then ends by throwing, even after a deliberate cancel.
                    consumer.Close();
                    throw new ASException(this, "zavřený consumer");
                }
            }
        }
    }
}
