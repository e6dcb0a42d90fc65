using ExpressionEvaluator;
using AlriDor.Funkce;
using Itenso.TimePeriod;
using AlriDor.Extensions;

namespace AlriDor.Dochazka.D4
{
    /// <summary>
    /// starší verze (nepoužívaná)
    /// </summary>
    public partial class DochazkaD4Old :IDochazkaD4
    {
    }
}
