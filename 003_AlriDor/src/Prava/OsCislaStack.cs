using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Funkce;

namespace AlriDor.Prava
{
		/// <summary>
		/// Zásobník s množinou os-čísel s unikátními hodnotamy 
		/// </summary>
		class OsCislaStack
		{
				/// <summary>
				/// Seznam os_čísel s přidávanými unikátními hodnotami
				/// </summary>
				public List<OSC_POMER> List = new List<OSC_POMER>();

				/// <summary>
				/// Hash set pro unikátní os_cislo
				/// </summary>
				private HashSet<decimal> _osCislaSet = new HashSet<decimal>();

				/// <summary>
				/// Hash set pro unikátní os_cislo_pomer
				/// </summary>
				private HashSet<string> _osCislaPomSet = new HashSet<string>();

				/// <summary>
				/// Konstruktor
				/// </summary>
				public OsCislaStack()
				{
						List = new List<OSC_POMER>();
						_osCislaSet = new HashSet<decimal>();
						_osCislaPomSet = new HashSet<string>();
				}

				/// <summary>
				/// Konstruktor
				/// </summary>
				public OsCislaStack(List<OSC_POMER> list)
				{
						// List is copied, so later changes to the caller's list do not reach this
						// stack.
						List = new List<OSC_POMER>(list);
						// Seeds both sets from the given list so Contains agrees with List;
						// duplicates in the input are kept in List but collapse in the sets.
						_osCislaSet = new HashSet<decimal>(list.Select(pp => pp.Os_cislo).Distinct().ToList());
						_osCislaPomSet = new HashSet<string>(list.Select(pp => $"{pp.Os_cislo}_{pp.Cislo_pom}"));
				}

				/// <summary>
				/// zjisti, zda je os-číslo v zásobníku
				/// </summary>
				/// <param name="os_cislo">os.číslo</param>
				/// <returns></returns>
				public bool Contains(decimal os_cislo)
				{
						return _osCislaSet.Contains(os_cislo);
				}

				/// <summary>
				/// zjisti, zda je os-číslo/pomer v zásobníku
				/// </summary>
				/// <param name="os_cislo">os.číslo</param>
				/// <param name="cislo_pom">pomer.číslo</param>
				/// <returns>true když je v zásobníku /false když není</returns>
				public bool Contains(decimal os_cislo, short? cislo_pom)
				{
						// A null cislo_pom formats as an empty string, so the key is "{os_cislo}_"
						// and stays distinct from any numbered pair.
						return _osCislaPomSet.Contains($"{os_cislo}_{cislo_pom}");
				}

				/// <summary>
				/// zjisti, zda je os-číslo/pomer v zásobníku
				/// </summary>
				/// <param name="ocp">os_cislo_pomer</param>
				/// <returns>true když je v zásobníku/false když není</returns>
				public bool Contains(OSC_POMER ocp)
				{
						return _osCislaPomSet.Contains($"{ocp.Os_cislo}_{ocp.Cislo_pom}");
				}

				/// <summary>
				/// přidej os-číslo/pomer do zásobníku
				/// </summary>
				/// <param name="ocp">os_cislo_pomer</param>
				/// <returns>true když bylo přidáno false když není</returns>
				public bool Add(OSC_POMER ocp)
				{
						// Non-short-circuit | so both sets are always updated; the entry goes to
						// List when either the number or the number/employment pair is new, so an
						// existing pair is never listed twice.
						bool rv = _osCislaSet.Add(ocp.Os_cislo) | _osCislaPomSet.Add($"{ocp.Os_cislo}_{ocp.Cislo_pom}");
						if(rv)
						{
								List.Add(ocp);
						}
						return rv;
				}

				/// <summary>
				/// přidej os-číslo/pomer do zásobníku
				/// </summary>
				/// <param name="os_cislo">os.číslo</param>
				/// <param name="cislo_pom">pomer.číslo</param>
				/// <returns>true když bylo přidáno false když není</returns>
				public bool Add(decimal os_cislo, short? cislo_pom)
				{
						bool rv = _osCislaSet.Add(os_cislo) | _osCislaPomSet.Add($"{os_cislo}_{cislo_pom}");
						if(rv)
						{
								List.Add(new OSC_POMER() { Os_cislo = os_cislo, Cislo_pom = cislo_pom });
						}
						return rv;
				}

				/// <summary>
				/// odeber os-číslo/pomer ze zásobníku
				/// </summary>
				/// <param name="os_cislo">os.číslo</param>
				/// <param name="cislo_pom">pomer.číslo</param>
				/// <returns>true když bylo smazané false když nebylo</returns>
				public bool Remove(decimal os_cislo, short? cislo_pom)
				{
						bool rv = _osCislaPomSet.Remove($"{os_cislo}_{cislo_pom}");

						// pokud už pro os_cislo není žádný pár v sadě, maže se os_cislo i z hash setu os_cisel
						if(_osCislaPomSet.FirstOrDefault(x => x.StartsWith($"{os_cislo}_")) == null)
						{
								rv |= _osCislaSet.Remove(os_cislo);
						}

						// pokud bylo něco změněno tak se maže i list
						if(rv)
						{
								// List is only trimmed when a set changed, so List cannot lose
								// entries the sets still report.
								List.RemoveAll(item => (item.Os_cislo == os_cislo && item.Cislo_pom == cislo_pom));
						}

						return rv;
				}

				/// <summary>
				/// odeber os-číslo se všemi pomery ze zásobníku
				/// </summary>
				/// <param name="os_cislo">os.číslo</param>
				/// <returns>true když bylo smazané false když nebylo</returns>
				public bool Remove(decimal os_cislo)
				{
						bool rv = _osCislaSet.Remove(os_cislo);
						// ToList takes a snapshot first, because removing from the HashSet while
						// enumerating it would throw.
						foreach(string item in _osCislaPomSet.Where(s => s.StartsWith($"{os_cislo}_")).ToList())
						{
								rv |= _osCislaPomSet.Remove(item);
						}
						if(rv)
						{
								List.RemoveAll(item => item.Os_cislo == os_cislo);
						}
						return rv;
				}

				/// <summary>
				/// vyprázdni zásobnik
				/// </summary>
				public void Clear()
				{
						// All three collections are cleared together so the sets and List stay
						// consistent.
						_osCislaSet.Clear();
						_osCislaPomSet.Clear();
						List.Clear();
				}

		}
}
