using System;
using AlriDor.AS.ASClasses;
using AlriDor.Zpravy;
using ASServer;
using Xunit;

namespace Backend.Tests.ASServerTasks
{
    /// <summary>The application server's timed tasks, each run as its timer runs it (Prepare, then Process).</summary>
    [Collection("Database")]
    public class TimedTasksTests
    {
        /// <summary>N068: the payroll program's "is the server running" requests are answered: each is set inactive
        /// and the task leaves its info message.</summary>
        [Fact]
        public void Health_check_marks_the_payroll_programs_request_answered()
        {
            string cs = TasksDatabase.Fresh();
            TasksDatabase.Execute("INSERT INTO zpr_notif (id, typ, nazev, datum_od, datum_do, storno, aktivni) VALUES (501, 68, 'Test běhu AS', CURRENT_DATE, CURRENT_DATE, 0, 1)");

            Notification task = TasksDatabase.Task("N068_TestBehuAS");
            task.Prepare();
            task.Process();

            Assert.Equal(0, Convert.ToInt32(TasksDatabase.Scalar(cs, "SELECT aktivni FROM zpr_notif WHERE id = 501")));
            Assert.Equal("Aplikaci VALSANO mzdy byla předána informace o spuštění AS.",
                TasksDatabase.Scalar(cs, "SELECT z.info FROM zpravy z JOIN zpr_notif n ON n.id = z.notif_id WHERE n.typ = 68 AND n.id <> 501"));
        }

        /// <summary>N019: an employee whose probation ends within the task's days gets a message at the work e-mail;
        /// one whose probation ends later gets none.</summary>
        [Fact]
        public void End_of_probation_queues_a_message_to_the_employees_work_email()
        {
            string cs = TasksDatabase.Fresh();
            TasksDatabase.Execute(@"INSERT INTO cis_notifikaci (kod, nazev, priorita, specifikum_1, specifikum_2) VALUES (19, 'Ukončení zkušební doby', 10, '7', '0');
                INSERT INTO pracovnici (os_cislo, jmeno, prijmeni) VALUES (101, 'Jan', 'Novák'), (102, 'Eva', 'Malá');
                INSERT INTO prac_pom (os_cislo, cislo_pom, zk_doba) VALUES (101, 2, CURRENT_DATE + 5), (102, 1, CURRENT_DATE + 30);
                INSERT INTO telefony (os_cislo, tel_kam, tel_cislo) VALUES (101, 'E-mail do práce', 'jan.novak@firma.example'), (102, 'E-mail do práce', 'eva.mala@firma.example')");

            Notification task = TasksDatabase.Task("N019_KonecZkusebniDoby");
            task.Prepare();

            Assert.Equal("jan.novak@firma.example", TasksDatabase.Scalar(cs, "SELECT z.adresa FROM zpravy z JOIN zpr_notif n ON n.id = z.notif_id WHERE n.typ = 19 AND n.os_cislo = 101"));
            Assert.Equal(1, Convert.ToInt32(TasksDatabase.Scalar(cs, "SELECT COUNT(*) FROM zpravy")));
            string body = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString(Convert.ToInt32(TasksDatabase.Scalar(cs, "SELECT telo FROM zpravy")));
            Assert.Contains("Vám končí zkušební doba na pracovním poměru číslo 2", body);
        }

        /// <summary>The licence gate: a task not released for the customer (N019 without its module) is not started by
        /// the server, though it is enabled and due at once.</summary>
        [Fact]
        public void A_task_not_released_for_the_customer_does_not_run()
        {
            string cs = TasksDatabase.Fresh();
            TasksDatabase.Execute(@"INSERT INTO cis_notifikaci (kod, nazev, priorita) VALUES (19, 'Ukončení zkušební doby', 10);
                INSERT INTO pracovnici (os_cislo, jmeno, prijmeni) VALUES (101, 'Jan', 'Novák');
                INSERT INTO prac_pom (os_cislo, cislo_pom, zk_doba) VALUES (101, 1, CURRENT_DATE + 5);
                INSERT INTO telefony (os_cislo, tel_kam, tel_cislo) VALUES (101, 'E-mail do práce', 'jan.novak@firma.example')");

            Notification task = TasksDatabase.Task("N019_KonecZkusebniDoby");
            Assert.True(task.IsEnabled);
            Assert.False(task.IsReleased);
            task.Start();
            System.Threading.Thread.Sleep(2500);

            Assert.Equal(0, Convert.ToInt32(TasksDatabase.Scalar(cs, "SELECT COUNT(*) FROM zpr_notif")));
        }

        /// <summary>N099: a generic task's template (007's KSAS_Template, saved as the settings tool saves it) is
        /// rendered over its query's rows into one report message to each of its recipients.</summary>
        [Fact]
        public void Generic_task_renders_its_template_over_the_query_into_a_report_message()
        {
            string cs = TasksDatabase.Fresh();
            TasksDatabase.Execute(@"INSERT INTO cis_notifikaci (kod, nazev, priorita) VALUES (1001, 'Přehled zaměstnanců', 10);
                INSERT INTO pracovnici (os_cislo, jmeno, prijmeni) VALUES (101, 'Jan', 'Novák'), (102, 'Eva', 'Malá')");
            AlriDor.AS.Svc.AsWinService.g_connection_string = cs;
            AlriDor.AS.Svc.AsWinService.g_provider_name = "System.Data.Odbc";
            Objects.ServicePath = AppDomain.CurrentDomain.BaseDirectory;
            Objects.Init();
            var template = new KSAS_Template
            {
                Code = 1001,
                Name = "Přehled zaměstnanců",
                DataSource = new KSAS_Template.DataSourceType { Type = KSAS_Template.EDataSourceType.Sql, Source = "SELECT jmeno, prijmeni FROM pracovnici ORDER BY os_cislo" },
                Variables = "@jmeno,@prijmeni",
                Header = Template.ExportDocument(ASTemplate.SimpleTextToRadDocument("Zaměstnanci:")),
                Body = Template.ExportDocument(ASTemplate.SimpleTextToRadDocument("@jmeno @prijmeni;")),
                Footer = Template.ExportDocument(ASTemplate.SimpleTextToRadDocument("")),
                RecipientsEmails = "vedouci@firma.example",
                TemplateType = KSAS_Template.ETemplateType.UserNotification,
            };
            new Template { Kod = 1001, Nazev = template.Name }.Save(template);

            new N099_Sablona(1001).VytvoreniSablony();

            Assert.Equal("vedouci@firma.example", TasksDatabase.Scalar(cs, "SELECT z.adresa FROM zpravy z JOIN zpr_notif n ON n.id = z.notif_id WHERE n.typ = 1001"));
            string body = System.Net.WebUtility.HtmlDecode(AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString(Convert.ToInt32(TasksDatabase.Scalar(cs, "SELECT telo FROM zpravy"))));
            Assert.Contains("Zaměstnanci:", body);
            Assert.Contains("Jan Novák;", body);
            Assert.Contains("Eva Malá;", body);
        }

        /// <summary>N067 (old style, run as its timer runs it): an employee whose fixed-term contract ends within the
        /// task's days gets one end-of-contract message at the work e-mail, however often the task runs that day.</summary>
        [Fact]
        public void End_of_fixed_term_contract_queues_one_message_a_day_to_the_employee()
        {
            string cs = TasksDatabase.Fresh();
            TasksDatabase.Execute(@"INSERT INTO cis_notifikaci (kod, nazev, priorita, datum_od, datum_do, specifikum_1, specifikum_2, specifikum_3, specifikum_4, specifikum_5, specifikum_6, specifikum_7)
                    VALUES (67, 'Ukončení doby určité', 10, DATE '2000-01-01', DATE '2099-12-31', '7', '', '', '', '', '', '');
                INSERT INTO pracovnici (os_cislo, jmeno, prijmeni) VALUES (101, 'Jan', 'Novák');
                INSERT INTO prac_pom (os_cislo, cislo_pom, datum_ukonc) VALUES (101, 1, CURRENT_DATE + 3);
                INSERT INTO telefony (os_cislo, tel_kam, tel_cislo) VALUES (101, 'E-mail do práce', 'jan.novak@firma.example');
                INSERT INTO e_param (polozka, hodnota, plati_od) VALUES ('AS_SMTP', '127.0.0.1', DATE '2000-01-01'), ('AS_SMTP_Port', '9', DATE '2000-01-01')");

            Assert.True(Objects.InitNotifInfos());
            var task = (INotifImplementedToAS)Activator.CreateInstance(typeof(Notification).Assembly.GetType("ASServer.N067_KonecDobyUrcite", true));
            task.Prepare();
            task.Prepare();

            Assert.Equal(1, Convert.ToInt32(TasksDatabase.Scalar(cs, "SELECT COUNT(*) FROM zpravy")));
            Assert.Equal("jan.novak@firma.example", TasksDatabase.Scalar(cs, "SELECT z.adresa FROM zpravy z JOIN zpr_notif n ON n.id = z.notif_id WHERE n.typ = 67 AND n.os_cislo = 101"));
            string body = AlriDor.Data.SqlPrikaz.ExecuteScalarBlobString(Convert.ToInt32(TasksDatabase.Scalar(cs, "SELECT telo FROM zpravy")));
            Assert.Contains("Vám končí doba určitá na pracovním poměru číslo 1.", body);
        }

        /// <summary>N001 (old style, released without a key): the payroll program's payslip message is not mailed when the
        /// payslip is missing from the archive; the message says why and its notification stays for another try.</summary>
        [Fact]
        public void Payslip_task_refuses_a_payslip_missing_from_the_archive()
        {
            string cs = TasksDatabase.Fresh();
            TasksDatabase.Execute(@"INSERT INTO cis_notifikaci (kod, nazev, priorita, datum_od, datum_do) VALUES (1, 'Výplatní lístky', 10, DATE '2000-01-01', DATE '2099-12-31');
                INSERT INTO zpr_notif (id, typ, nazev, predmet, datum_od, datum_do, cas_od, cas_do, priorita, grupa, storno, aktivni, os_cislo)
                    VALUES (11, 1, 'Výplatní lístek', 'Výplatní lístek', CURRENT_DATE, CURRENT_DATE, '000000', '235959', 1, 0, 0, 1, 101);
                INSERT INTO archiv_vl (id, os_cislo, obdobi) VALUES (7, 101, DATE '2026-11-01')");
            // The message as the payroll program queues it (Notif_vypllistek.Kontrola): body, address, the payslip attached.
            string err = null;
            int zprava = AlriDor.Zpravy.Zpravy.Insert(11, Zprava.TypZpravy.e_mail, "jan.novak@firma.example", 0, "Výplatní lístek 11/2026", "Dobrý den, posíláme výplatní lístek.",
                DateTime.Today, DateTime.Today, "000000", "235959", 1, 0, 5, "UTF8", null, null, null, null, null, ref err);
            AlriDor.Zpravy.Zpravy.InsertPriloha(zprava, 7, "VL vl_101.pdf");
            Assert.True(Objects.InitNotifInfos());

            var task = (INotifImplementedToAS)Activator.CreateInstance(typeof(N001_VyplatniListek));
            task.Proccess();

            Assert.Equal("Příloha emailu - tělo výplatního lístku - není v archívu.", TasksDatabase.Scalar(cs, "SELECT chyba FROM zpravy WHERE id = " + zprava));
            Assert.Equal(1, Convert.ToInt32(TasksDatabase.Scalar(cs, "SELECT aktivni FROM zpr_notif WHERE id = 11")));
        }
    }
}
