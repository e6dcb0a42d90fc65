/*
 * Runs one automatic pass over requests. Process loads every request in the parameter period and
 * raises the started event. It then applies the tasks listed in the parameters to each request:
 * moving the request to its workflow state once a time limit is reached, and sending reminder
 * notifications. Last, it sends the collected reward-type reminders as one batch and raises the
 * completed event. Per-request work raises one-started and one-completed events. Failures go
 * through an error event whose handler decides, through AbortProcessing, whether the rest of that
 * request's handling is skipped. The loaded list, the processed counter and the reward list are
 * instance state shared by these steps.
 */
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using static AlriDor.Pozadavky.Pozadavekpredpisy;
using static AlriDor.Pozadavky.WorkflowMaster;
using static AlriDor.Pozadavky.WorkflowProces;

namespace AlriDor.Pozadavky
{
	public class ASPozadavky
	{
		#region eventhandling
		public delegate void ASPozadavkyProcessStarted(object sender, ASPozadavkyProcessStartedArgs args);
		public event ASPozadavkyProcessStarted ASPozadavkyProcessStartedEvent;
		public delegate void ASPozadavkyProcessCompleted(object sender, ASPozadavkyProcessCompletedArgs args);
		public event ASPozadavkyProcessCompleted ASPozadavkyProcessCompletedEvent;

		public delegate void ASPozadavkyProcessOneStarted(object sender, ASPozadavkyProcessOneArgs args);
		public event ASPozadavkyProcessOneStarted ASPozadavkyProcessOneStartedEvent;
		public delegate void ASPozadavkyProcessOneCompleted(object sender, ASPozadavkyProcessOneArgs args);
		public event ASPozadavkyProcessOneCompleted ASPozadavkyProcessOneCompletedEvent;
		/// <summary>
		/// The args go by ref, so a handler can set AbortProcessing, or even replace the args
		/// object, and the caller reads the result after the invoke.
		/// </summary>
		public delegate void ASPozadavkyProcessOneError(object sender, ref ASPozadavkyProcessOneErrorArgs args);
		public event ASPozadavkyProcessOneError ASPozadavkyProcessOneErrorEvent;

		#endregion

		/// <summary>
		/// Holds the period and the task list. It is read by the initial load, by the re-read after
		/// a state change and by the batch notification.
		/// </summary>
		private ASPozadavkyParam _param;
		#region ctor
		public ASPozadavky(ASPozadavkyParam par)
		{
			this._param = par;
		}
		#endregion ctor

		private PozadavekSeznam.ResultData _data;
		private int _pocet_zpracovanych;
		/// <summary>
		/// Reward-type requests due for a reminder are gathered here during the pass instead of
		/// being mailed one by one. The list is reset when the process starts and sent when it
		/// completes.
		/// </summary>
		private List<Str_workfl_proc> _lst_jalritor_odmeny = new List<Str_workfl_proc>();

		/// <summary>
		/// The order matters: the list must be loaded before the started args read its Count, and
		/// OnProcessStarted must empty the reward list before _process fills it.
		/// </summary>
		public void Process()
		{
			this._pocet_zpracovanych = 0;
			this._seznamPozadavku();
			ASPozadavkyProcessStartedArgs args = new ASPozadavkyProcessStartedArgs()
			{
				PocetNactenychPozadavku = this._data.Count
			};
			this.OnProcessStarted(this, args);
			_process();
			ASPozadavkyProcessCompletedArgs cargs = new ASPozadavkyProcessCompletedArgs()
			{
				PocetZpracovanych = this._pocet_zpracovanych
			};
			this.OnProcessCompleted(cargs);
		}

		#region eventhandling invoke

		protected virtual void OnProcessStarted(object sender, ASPozadavkyProcessStartedArgs args)
		{
			// The list is reset here so each run starts empty. An override that skips the base
			// call would carry over the previous run's entries.
			this._lst_jalritor_odmeny = new List<Str_workfl_proc>();
			ASPozadavkyProcessStartedEvent?.Invoke(this, args);
		}
		protected virtual void OnProcessCompleted(ASPozadavkyProcessCompletedArgs args)
		{
			// One batch notification is sent for all collected reward-type requests, dated from
			// ObdobiOd, before subscribers hear of completion.
			new ZakSpec.OdmenyJalritor.NotifikacePT(this._param.ObdobiOd, ZakSpec.OdmenyJalritor.TypNotifikacePT.UPOZORNENI, "Upozorňovací notifikace")
					.PrepareAndSend(_lst_jalritor_odmeny);

			ASPozadavkyProcessCompletedEvent?.Invoke(this, args);
		}

		protected virtual void OnProcessOneStarted(ASPozadavkyProcessOneArgs args)
		{
			ASPozadavkyProcessOneStartedEvent?.Invoke(this, args);
		}
		protected virtual void OnProcessOneCompleted(ASPozadavkyProcessOneArgs args)
		{
			ASPozadavkyProcessOneCompletedEvent?.Invoke(this, args);

		}
		protected virtual void OnProcessOneError(ref ASPozadavkyProcessOneErrorArgs args)
		{
			ASPozadavkyProcessOneErrorEvent?.Invoke(this, ref args);
		}
		#endregion
		/// <summary>
		/// Automatické zpracování musí vidět záznamy vedené v historii, ale nesmíme znepřístupnit průběžně vedené záznamy!
		/// </summary>
		private void _seznamPozadavku()
		{
			// The same period bounds are given for both date ranges, with ObdobiDo passed through
			// PosledniDen. The flag passed to PozadavekSeznamPars makes the query include records
			// kept in history, as the summary requires.
			this._data = new PozadavekSeznam(new PozadavekSeznamPars(true)).RetrieveResult
							(
							0,
							0,
							"vse",
							"vse",
							"vse",
							this._param.ObdobiOd,
							this._param.ObdobiDo.PosledniDen(),
							this._param.ObdobiOd,
							this._param.ObdobiDo.PosledniDen(),
							string.Empty,
							"vsebp",
							"r,n",
							0,
							Int32.MaxValue,
							string.Empty,
							string.Empty
							);
		}

		/// <summary>
		/// 1) procesor upozornění – dotaz na pruběžné vedený požadavek. Pokud se nenajde nastavující to, jít dál. Notifikace se nastaví u každého stavu v workflow (nepovinně).
		///in_stav[], in_dny[] , out_datum(dny, hhmm od okamžiku této akce), notif_zpr_z_vyrazu, notif_interval_hod ; v notif_datum
		///Automatika to vyhodnotí ( _stav, _dny, _hhmm, _zprava, _interval_hod)       
		///   if dny>0
		///		datum = dny + hhmm (od okamžiku této akce předchozí akce)
		///   if dny<=0
		///		datum = dny + hhmm (od okamžiku dokončení stavu)
		/// </summary>
		private void _process()
		{
			// Returning from the lambda only moves on to the next request. A false from the
			// time-limit step skips the notification step for that request, and the notification
			// step's own result is ignored, so the loop always visits every loaded request.
			this._data.Data.ForEach(aa =>
			{
				if (this._param.Ulohy.Contains(ASPozadavkyUloha.LimitCas) && !this._processJedenLimitCas((PozadavekSeznam.Pozad)aa)) return;
				if (this._param.Ulohy.Contains(ASPozadavkyUloha.Notifikace)) this._processJedenNotifikace((PozadavekSeznam.Pozad)aa);
			});
		}

		/// <summary>
		/// Returns true when the request needed nothing or was handled. It returns false only when
		/// an error handler sets AbortProcessing.
		/// </summary>
		private bool _processJedenNotifikace(PozadavekSeznam.Pozad p)
		{
			// The concrete type is found by name, "AlriDor.Pozadavky.Pozadavek" + typp. A typp
			// with no matching type makes Type.GetType return null, and CreateInstance then
			// throws, outside any try.
			PozadavekZpracovaniAbstract Pozad = (PozadavekZpracovaniAbstract)Activator.CreateInstance(Type.GetType("AlriDor.Pozadavky.Pozadavek" + p.typp), new object[] { p.id_poz });
			if (Pozad.Expirace.Expiroval) return true;
			// With no interval, no threshold and no expression, the request has no reminder
			// configured.
			if (!Pozad.NotifInterval.HasValue && !Pozad.NotifPrah.HasValue && string.IsNullOrEmpty(Pozad.NotifExpression))
				return true;
			DateTime? posledniNotifCas = Pozad.GetLastNotifCas();

			// A threshold that is still in the future holds the reminder back until that time
			// passes.
			if (Pozad.NotifPrah.HasValue && Pozad.NotifPrah > DateTime.Now) return true;
			try
			{
			bool? notifExp = Pozad.VyhodnoceniNotifVyrazu();
				// Only an explicit false from the expression stops the reminder; a null result
				// lets it go on.
				if (notifExp.HasValue && !notifExp.Value) return true;
			}
			catch (Exception ex)
			{
				ASPozadavkyProcessOneErrorArgs eargs = new ASPozadavkyProcessOneErrorArgs()
				{
					Exception = ex,
					Data = p
				};
				this.OnProcessOneError(ref eargs);
				if (eargs.AbortProcessing) return false;
				else return true;

			}

			// A reminder is sent only when an interval is set. With an interval of 24 hours and
			// the last reminder at 08:00 yesterday, it is due from 08:00 today. With no earlier
			// reminder, it is due at once. A request that has only a threshold or only an
			// expression never gets here.
			if (Pozad.NotifInterval.HasValue && (!posledniNotifCas.HasValue || posledniNotifCas.Value.AddHours(Pozad.NotifInterval.Value) <= DateTime.Now))
			{
				ASPozadavkyProcessOneArgs args = new ASPozadavkyProcessOneArgs()
				{
					Data = p,
					Zpracovano = false
				};

				OnProcessOneStarted(args);

				try
				{
					workfl_proc wrkfl_proc = new workfl_proc();

					// The full request structures are loaded from the workflow process found for
					// id_poz. A null id_poz throws inside the try and is reported through the
					// error event.
					Str_pozadavek dataProNotifRozhrani = AlriDor.Pozadavky.Pozadavek.NaplnStrukturyPozadavku(
					AlriDor.Pozadavky.WorkflowProces.NaplnStrukturuPodleIdPoz(p.id_poz.Value).id,
					p.id_poz.Value);

					// Reward-type requests are deferred to the batch sent in OnProcessCompleted.
					// All others are mailed immediately as reminder notifications.
					if ( dataProNotifRozhrani.Hlavicka.typ == "odmenypt" )
						this._lst_jalritor_odmeny.Add( dataProNotifRozhrani.ProcesStav );
					else
						AlriDor.Pozadavky.WorkflowProces.CreateAndSendMail( ref dataProNotifRozhrani, AdresatZdrojVolani.UpominaciNotifikace );
				}
				catch (Exception ex)
				{
					ASPozadavkyProcessOneErrorArgs eargs = new ASPozadavkyProcessOneErrorArgs()
					{
						Exception = ex,
						Data = p
					};
					this.OnProcessOneError(ref eargs);
					if (eargs.AbortProcessing) return false;
					else return true;
				}
				args = new ASPozadavkyProcessOneArgs()
				{
					Data = p,
					Zpracovano = true
				};
				OnProcessOneCompleted(args);
				// The counter grows only after a successful send, so failed requests are not
				// counted.
				this._pocet_zpracovanych++;
			}
			return true;
		}
		/// <summary>
		/// Moves a non-expired request to the state the workflow gives, once its time limit passes
		/// or its limit expression evaluates to true. It returns false only when an error handler
		/// asks to abort.
		/// </summary>
		private bool _processJedenLimitCas(PozadavekSeznam.Pozad p)
		{
			PozadavekZpracovaniAbstract Pozad = (PozadavekZpracovaniAbstract)Activator.CreateInstance(Type.GetType("AlriDor.Pozadavky.Pozadavek" + p.typp), new object[] { p.id_poz });
			if (Pozad.Expirace.Expiroval) return true;
			bool? limit_cas_exp = false;
			try
			{
				limit_cas_exp = Pozad.VyhodnoceniLimitCasVyrazu();
			}
			catch (Exception ex)
			{
				ASPozadavkyProcessOneErrorArgs eargs = new ASPozadavkyProcessOneErrorArgs()
				{
					Exception = ex,
					Data = p
				};
				this.OnProcessOneError(ref eargs);
				if (eargs.AbortProcessing) return false;
				else return true;
			}
			// A null expression result counts as false through GetValueOrDefault, so then only the
			// stored time limit can trigger the transition.
			if (Pozad.LimitCas <= DateTime.Now || limit_cas_exp.GetValueOrDefault())
			{
				Str_workfl_stavy stav = new WorkflowMaster(p.id_poz.Value, p.typp).GetAktualniStavProAS();
				// An empty state from the workflow means there is no state to move to, and the
				// request is left untouched.
				if (!string.IsNullOrEmpty(stav.stav))
				{


					ASPozadavkyProcessOneArgs args = new ASPozadavkyProcessOneArgs()
					{
						Data = p,
						Zpracovano = false
					};
					OnProcessOneStarted(args);

					PozadavekSeznam.ResultData resData;
					try
					{
						// The transition is recorded with a fixed note. The counter is increased
						// only if the call does not throw.
						WorkflowProces.KrokProcesuTrans(p.id_poz.Value, stav.stav, "Automaticky provedeno", 0);

						this._pocet_zpracovanych++;
					}
					catch (Exception ex)
					{
						ASPozadavkyProcessOneErrorArgs eargs = new ASPozadavkyProcessOneErrorArgs()
						{
							Exception = ex,
							Data = p
						};
						this.OnProcessOneError(ref eargs);
						if (eargs.AbortProcessing) return false;
						else return true;
					}
					// The request is read again by id after the transition, so the completed event
					// carries its updated list row. Data[0] needs the query to return that row; an
					// empty result throws here, outside any try.
					resData = new PozadavekSeznam().RetrieveResult
						(
						p.id_poz.Value,
						0,
						"vše",
						"vše",
						"vše",
						this._param.ObdobiOd,
						this._param.ObdobiDo,
						this._param.ObdobiOd,
						this._param.ObdobiDo,
						string.Empty,
						string.Empty,
						"r,n",
						0,
						Int32.MaxValue,
						string.Empty,
						string.Empty
						); ;
					args = new ASPozadavkyProcessOneArgs()
					{
						Data = (PozadavekSeznam.Pozad)resData.Data[0],
						Zpracovano = true
					};
					OnProcessOneCompleted(args);
				}
			}
			return true;
		}
	}

	/// <summary>
	/// The defaults cover the whole DateTime range and run only the time-limit task.
	/// </summary>
	public class ASPozadavkyParam
	{
		public ASPozadavkyParam()
        {
			this.ObdobiOd = DateTime.MinValue;
			this.ObdobiDo = DateTime.MaxValue;
			this.Ulohy = new List<ASPozadavkyUloha>();
			this.Ulohy.Add(ASPozadavkyUloha.LimitCas);
		}
		public ASPozadavkyParam(List<ASPozadavkyUloha> ulohy)
			:this()
        {
			// Clearing first removes the default task, so the given list replaces it rather than
			// adding to it. Duplicates in the given list are kept.
			this.Ulohy.Clear();
			this.Ulohy.AddRange(ulohy);
		}
		public DateTime ObdobiOd { get; set; }
		public DateTime ObdobiDo { get; set; }
		public List<ASPozadavkyUloha> Ulohy { get; set; }
	}

	
	#region EventArgs
	public class ASPozadavkyProcessCompletedArgs : EventArgs
	{
		public int PocetZpracovanych { get; set; }
	}
	public class ASPozadavkyProcessStartedArgs : EventArgs
	{
		public int PocetNactenychPozadavku { get; set; }
	}
	public class ASPozadavkyProcessOneArgs : EventArgs
	{
		public PozadavekSeznam.Pozad Data { get; set; }
		public bool Zpracovano { get; set; }
	}
	public class ASPozadavkyProcessOneErrorArgs : EventArgs
	{
		public PozadavekSeznam.Pozad Data { get; set; }
		public Exception Exception { get; set; }
		/// <summary>
		/// Set by an error handler. It is read right after the error event to decide whether the
		/// current request's remaining steps are skipped.
		/// </summary>
		public bool AbortProcessing { get; set; }
	}
	#endregion EventArgs
}
