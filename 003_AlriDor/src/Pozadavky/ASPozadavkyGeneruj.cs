/*
 * Creates requests in bulk. For type "predpisy", fillBuffer asks for the personal numbers chosen
 * by par1. Process then raises the started event with their count and inserts one request per
 * number for the current period, due five days from today. It ends with the completed event and
 * the success count. Each insert is wrapped in one-started and one-completed events, and failures
 * go through an error event. For any other type no work is done, and the started and completed
 * events report zero.
 */
using System;
using System.Collections.Generic;

namespace AlriDor.Pozadavky
{
	public class ASPozadavkyGeneruj
	{
			#region eventhandling
		public delegate void ASPozadavkyProcessStarted(object sender, ASPozadavkyProcessStartedArgs args);
		public event ASPozadavkyProcessStarted ASPozadavkyProcessStartedEvent;
		public delegate void ASPozadavkyProcessOneStarted(object sender, ASPozadavkyGenerujProcessOneArgs args);
		public event ASPozadavkyProcessOneStarted ASPozadavkyProcessOneStartedEvent;
		public delegate void ASPozadavkyProcessCompleted(object sender, ASPozadavkyProcessCompletedArgs args);
		public event ASPozadavkyProcessCompleted ASPozadavkyProcessCompletedEvent;
		public delegate void ASPozadavkyProcessOneCompleted(object sender, ASPozadavkyProcessOneArgs args);
		public event ASPozadavkyProcessOneCompleted ASPozadavkyProcessOneCompletedEvent;
		public delegate void ASPozadavkyProcessOneError(object sender, ref ASPozadavkyGenerujProcessOneErrorArgs args);
		public event ASPozadavkyProcessOneError ASPozadavkyProcessOneErrorEvent;

		protected virtual void OnProcessOneStarted(ASPozadavkyGenerujProcessOneArgs args)
		{
			this.ASPozadavkyProcessOneStartedEvent?.Invoke(this, args);
		}
		protected virtual void OnProcessOneCompleted(ASPozadavkyProcessOneArgs args)
		{
			this.ASPozadavkyProcessOneCompletedEvent?.Invoke(this, args);
		}
		protected virtual void OnProcessOneError(ref ASPozadavkyGenerujProcessOneErrorArgs args)
		{
			this.ASPozadavkyProcessOneErrorEvent?.Invoke(this, ref args);
		}
		#endregion
		/// <summary>
		/// Counts successful inserts in the current run. Process resets it at the start of the run.
		/// </summary>
		private int _pocet_zpracovanych;
		#region ctor
		private string _typ = String.Empty;
		private string _par1 = String.Empty;
		private string _par2 = String.Empty;
		public ASPozadavkyGeneruj(string typ, string par1, string par2)
		{
			this._typ = typ;
			this._par1 = par1;
			this._par2 = par2;
		}
		#endregion ctor
		/// <summary>
		/// Filled by fillBuffer, and only for type "predpisy". Otherwise it stays empty.
		/// </summary>
		private List<decimal> _buffer_predpisy = new List<decimal>();

		public void Process()
		{
			this._pocet_zpracovanych = 0;
			this.fillBuffer();
			ASPozadavkyProcessStartedArgs args = new ASPozadavkyProcessStartedArgs()
			{
				PocetNactenychPozadavku = this._typ == "predpisy" ? this._buffer_predpisy.Count : 0 
			};
			this.OnProcessStarted(this, args);
			this._process();
			ASPozadavkyProcessCompletedArgs cargs = new ASPozadavkyProcessCompletedArgs()
			{
				 PocetZpracovanych = this._pocet_zpracovanych
			};
			this.OnProcessCompleted(cargs);
		}

		private void _process()
		{
			if (this._typ == "predpisy")
				this._buffer_predpisy.ForEach(aa => 
				{
					this._createPredpisy(aa);
				});
		}

		/// <summary>
		/// Returns false only when an error handler sets AbortProcessing. Returns true after a
		/// successful insert or a handled error.
		/// </summary>
		private bool _createPredpisy(decimal os_cislo)
		{
			ASPozadavkyGenerujProcessOneArgs args = new ASPozadavkyGenerujProcessOneArgs()
			{
				OsCislo = os_cislo,
				Zpracovano = false
			};

			this.OnProcessOneStarted(args);

			int id_poz = 0;
			PozadavekSeznam.ResultData resData;
			try
			{
				// Insert writes the new request id into id_poz through ref. The deadline is today
				// plus five days: a call on the 10th gives the 15th.
				Pozadavekpredpisy.Insert(ref id_poz, os_cislo, Globals.AktObdobi, DateTime.Today.AddDays(5));
				this._pocet_zpracovanych++;
			}
			catch (Exception ex)
			{
				ASPozadavkyGenerujProcessOneErrorArgs eargs = new ASPozadavkyGenerujProcessOneErrorArgs()
				{
					Exception = ex,
					OsCislo = os_cislo
				};
				this.OnProcessOneError(ref eargs);
				if (eargs.AbortProcessing) return false;
				else return true;
			}
			// The new request is read back by its id over the full date range, so the completed
			// event carries its list row. An empty result makes Data[0] throw outside the try.
			resData = new PozadavekSeznam().RetrieveResult
				(
				id_poz,
				0,
				"vše",
				"vše",
				"vše",
				DateTime.MinValue.Date,
				DateTime.MaxValue.Date,
				DateTime.MinValue.Date,
				DateTime.MaxValue.Date,
				string.Empty,
				string.Empty,
				"r,n",
				0,
				Int32.MaxValue,
				string.Empty,
				string.Empty
				); ;
			ASPozadavkyProcessOneArgs cargs = new ASPozadavkyProcessOneArgs()
			{
				Data = (PozadavekSeznam.Pozad)resData.Data[0],
				Zpracovano = true
			};
			this.OnProcessOneCompleted(cargs);
			return true;
		}

		private void fillBuffer()
		{
			if (this._typ == "predpisy")
			{
				// Each run replaces the buffer with the numbers selected by par1.
				this._buffer_predpisy = Pozadavekpredpisy.GetDataProHromZmenu(this._par1);
			}
		}



		#region eventhandling invoke

		protected virtual void OnProcessStarted(object sender, ASPozadavkyProcessStartedArgs args)
		{
			ASPozadavkyProcessStartedEvent?.Invoke(this, args);
		}
		protected virtual void OnProcessCompleted(ASPozadavkyProcessCompletedArgs args)
		{
			ASPozadavkyProcessCompletedEvent?.Invoke(this, args);
		}
		#endregion
	}
	public class ASPozadavkyGenerujProcessOneArgs : EventArgs
	{
		public decimal OsCislo { get; set; }
		public bool Zpracovano { get; set; }
	}
	public class ASPozadavkyGenerujProcessOneErrorArgs : EventArgs
	{
		public decimal OsCislo { get; set; }
		public Exception Exception { get; set; }
		public bool AbortProcessing { get; set; }
	}
}
