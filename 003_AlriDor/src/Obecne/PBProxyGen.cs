using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;


namespace AlriDor.Obecne
{
    public class PBProxyGen
    {
        private string _netClass;        
        private Assembly _assembly;
        private Type _classType;
        private bool _isStaticClass;
        private PBProxyClassAttribute _classAtr;
        /// <summary>
        /// Assembly name used by the one-argument constructor; Assembly.Load receives it as is, and
        /// the generated PB constructor event loads it with ".dll" appended.
        /// </summary>
        private string _assemblyName = "zdroje";
        /// <summary>
        /// Prefix and extension together form the proxy name and file name: a class named Invoice
        /// gives u_pbx_Invoice and u_pbx_Invoice.sru.
        /// </summary>
        private static string _proxyPrefix = "u_pbx_";
        private static string _fileExtension = "sru";
        private StringBuilder _syntax = new StringBuilder();
        private string _proxyObjectName = string.Empty;
        // uložené reference na strukturu constructor1 a zbývající strukturu parametrů tohoto construktoru
        private List<Tuple<ConstructorInfo, List<ParameterInfo>>> _ctors = new List<Tuple<ConstructorInfo, List<ParameterInfo>>>();
        /// <summary>
        /// Selected public methods, property accessors such as get_X/set_X included, each paired
        /// with its parameter list; filled by _collectInfo and read by _createforwardPrototypes and
        /// _createMethods.
        /// </summary>
        private List<Tuple<MethodInfo, List<ParameterInfo>>> _methods = new List<Tuple<MethodInfo, List<ParameterInfo>>>();
        /// <summary>
        /// Properties for the INDIRECT variable section; the INDIRECT lines name accessor functions
        /// that are emitted only when those accessors are also in _methods.
        /// </summary>
        private List<PropertyInfo> _properties = new List<PropertyInfo>();

        /// <summary>
        /// assemblyName goes to Assembly.Load, so it is an assembly name rather than a path;
        /// netClassName must be the namespace-qualified name that Assembly.GetType expects.
        /// </summary>
        public PBProxyGen(string assemblyName, string netClassName)
        {

            _assemblyName = assemblyName;
            _netClass = netClassName;
           
        }

        /// <summary>
        /// Keeps the default assembly name "zdroje".
        /// </summary>
        public PBProxyGen(string netClassName)
        {

            _netClass = netClassName;         
        }

        /// <summary>
        /// _getClass must run first because every later step reads _classType or _proxyObjectName,
        /// and _collectInfo must precede the writers because they only iterate the collected lists.
        /// Nothing clears _ctors, _methods, _properties or _syntax, so a second call on the same
        /// instance repeats every section in the returned text.
        /// </summary>
        public string GetSyntax()
        {
            _getClass();
            _collectInfo();
            _createHeaderTypes();
            _createProperties();
            _createforwardPrototypes();
            _createConstructors();
            _createMethods();
            _renderParantReference();
            return _syntax.ToString();
        }

        public string ProxyObjectFileName
        {
            // Before GetSyntax has run, _proxyObjectName is empty and this returns just ".sru";
            // afterwards it is e.g. u_pbx_Invoice.sru.
            get { return _proxyObjectName + "." + _fileExtension; }
        }

        private void _getClass()
        {


            _assembly = Assembly.Load(_assemblyName);

            // Only the short Name goes into the proxy name, so classes with the same name in
            // different namespaces give the same proxy name.
            _classType = _assembly.GetType(_netClass);
            _proxyObjectName = _proxyPrefix + _classType.Name;
            // C# static classes are compiled as abstract and sealed, which is how this test
            // recognises them; for a static class no constructor prototypes are written and the PB
            // constructor event does not create an instance.
            _isStaticClass = (_classType.IsAbstract && _classType.IsSealed);
        }


        /// <summary>
        /// A member is exposed if it carries PBProxyMethodAttribute itself or if a class-level flag
        /// (AllMembers, AllConstructors, AllMethods, AllProperties) covers its kind.
        /// </summary>
        private void _collectInfo()
        {
            // kolekci atributů nad třídou
            _classAtr = _classType.GetCustomAttribute(typeof(PBProxyClassAttribute)) as PBProxyClassAttribute;
            // jestliže není nastaven, může zůstat nastaveným pro všechny ostatní, naplní se tak aby nebyl null
            if (_classAtr == null)
            {
                // Without the class attribute the flags mean no DB connection in the constructor
                // event, an instance created automatically, errors shown, and every All* flag
                // false, so only members marked with PBProxyMethodAttribute are exposed. A class
                // that carries the attribute but leaves AutoInstantiate unset gets false there
                // instead.
                _classAtr = new PBProxyClassAttribute();
                _classAtr.DbConnectionNeeded = false;
                _classAtr.AutoInstantiate = true;
                _classAtr.ShowErrors = true; // default chování
                
            }
            

            // constructor(s)
            foreach (var constructr1 in _classType.GetConstructors())
            {

                if (constructr1.IsPublic)
                {
                    var conatr = constructr1.GetCustomAttribute(typeof(PBProxyMethodAttribute));
                    // máme konstruktor s PBProxyMethodAtributem, nebo je vše s atributem nebo jsou s atributem všechny konstruktory 
                    if ((conatr != null) || (_classAtr.AllMembers) || (_classAtr.AllConstructors))
                    {
                        // The parameter list is taken once here, so declaration, argument passing
                        // and read-back later all walk the same order.
                        List<ParameterInfo> paramInfo = constructr1.GetParameters().ToList();
                        //založení závazku se strukturou konstruktoru a strukturou jeho parametrů
                        var itemdata = Tuple.Create(constructr1, paramInfo);

                        _ctors.Add(itemdata);
                    }
                }
            }
            // methods

            foreach (var methodInfo in _classType.GetMethods())
            {
                if (methodInfo.IsPublic)
                {
                    var attr = methodInfo.GetCustomAttribute(typeof(PBProxyMethodAttribute));
                    // Finds the property, if any, whose getter or setter is this method, so
                    // accessors can be selected through the property's attribute or AllProperties
                    // instead of AllMethods.
                    var property = methodInfo.DeclaringType.GetProperties().Where(p => p.GetGetMethod() == methodInfo || p.GetSetMethod() == methodInfo).SingleOrDefault();
                    var withProperty = (property != null) && (!string.IsNullOrEmpty(property.Name));
                    Attribute attr2 = null;
                    if (withProperty)
                    {
                        attr2 = property.GetCustomAttribute(typeof(PBProxyMethodAttribute));
                    }
                    // Example: with only AllProperties set, get_Name and set_Name are taken while
                    // an ordinary method DoWork is not; with only AllMethods set it is the
                    // reverse, unless a member carries PBProxyMethodAttribute itself or on its
                    // property.
                    if ((attr != null) || (attr2 != null) || (_classAtr.AllMembers) || ((_classAtr.AllMethods) && !withProperty) ||
                        ((_classAtr.AllProperties) && withProperty))
                    {
                        List<ParameterInfo> paramInfo = methodInfo.GetParameters().ToList();
                        //založení závazku se strukturou metody a strukturou jejích parametrů
                        var itemdata = Tuple.Create(methodInfo, paramInfo);
                        _methods.Add(itemdata);
                    }
                }

            }

            foreach (var propertyInfo in _classType.GetProperties())
            {
                // The public getter is checked first and the public setter only when there is no
                // public getter; a property then passes by its own attribute, AllMembers or
                // AllProperties.
                if ((propertyInfo.GetGetMethod(false) ?? propertyInfo.GetSetMethod(false)).IsPublic)
                {
                    var property = propertyInfo.GetCustomAttribute(typeof(PBProxyMethodAttribute));

                    if ((property != null) || (_classAtr.AllMembers) || (_classAtr.AllProperties))
                    {
                        _properties.Add(propertyInfo);
                    }
                }
            }

        }


        // vytvoří hlavní použité datové typy
        private void _createHeaderTypes()
        {
            // Header and forward block declaring the proxy as a type inheriting from u_pbx, plus a
            // global variable of the same name.
            _syntax.AppendLine("$PBExportHeader$" + _proxyObjectName + ".sru");
            _syntax.AppendLine("forward");

            _syntax.AppendLine("global type " + _proxyObjectName + "  from u_pbx");
            _syntax.AppendLine("end type");
            _syntax.AppendLine("end forward");
            _syntax.AppendLine();

            _syntax.AppendLine("global type " + _proxyObjectName + " from u_pbx");
            _syntax.AppendLine("end type");
            _syntax.AppendLine("global " + _proxyObjectName + " " + _proxyObjectName);
            _syntax.AppendLine();


        }


        // vytvoří referenci zpět na parenta a je-li konstruktorem i destruktorem
        private void _renderParantReference()
        {
            // vytvoření reference zpět do parenta

            _syntax.AppendLine();
            // The create and destroy events only chain to the ancestor and carry the generated
            // banner comment.
            _syntax.AppendLine("on " + _proxyObjectName + ".create");
            _syntax.AppendLine("call super::create");
            _methodTextInfo();
            _syntax.AppendLine("end on");
            _syntax.AppendLine();

            // vytvoření destruktoru
            _syntax.AppendLine("on " + _proxyObjectName + ".destroy");
            _syntax.AppendLine("call super::destroy");
            _methodTextInfo();
            _syntax.AppendLine("end on");
            _syntax.AppendLine();

            // vytvoření konstruktoru
            _syntax.AppendLine("event constructor;call super::constructor;");
            _syntax.AppendLine("is_FullClassName = \"" + _netClass + "\"");
            if (!_classAtr.ShowErrors)
            {
                _syntax.AppendLine("ib_ShowErrors = false //použij of_IsError() a of_getErrorText()");
            }
            _syntax.AppendLine("iuo_bridge.of_loadassembly(\"" + _assemblyName + ".dll\")");
            _renderChybaOznameni("");
            // vytvoření instance class pokud je to nutné
            if (_classAtr.DbConnectionNeeded)
            {
                _syntax.AppendLine("iuo_bridge.of_DbConnect()");
                _renderChybaOznameni("");
            }
            // Static classes never get an instance here; their methods are called through
            // of_LoadClass instead.
            if ((!_isStaticClass) && (_classAtr.AutoInstantiate))
            {
                // The instance name is "pbx" followed by rand(32767), e.g. pbx1234;
                // _createConstructorMethod and _renderGetParametr build names the same way.
                _syntax.AppendLine("is_InstanceName = \"pbx\" + string(rand(32767))");
                _syntax.AppendLine("iuo_bridge.of_CreateInstance(is_FullClassName, is_InstanceName)");
                _renderChybaOznameni("");
                _syntax.AppendLine("ib_InstanceCreated = true ");
            }

            // ib_ready is set only after every step above succeeded; every generated function and
            // CreateInstance returns early while it is false.
            _syntax.AppendLine("ib_ready = true");
            _syntax.AppendLine("end event");
            _syntax.AppendLine();


            // vytvoření destruktoru
            _syntax.AppendLine("event destructor;");
            // The .NET instance is destroyed only when ib_InstanceCreated is set, which the
            // constructor event and CreateInstance do after creating one.
            _syntax.AppendLine("IF ib_InstanceCreated THEN");
            _syntax.AppendLine("	iuo_bridge.of_DestroyInstance(is_InstanceName)");
            _syntax.AppendLine("END IF");
            _syntax.AppendLine("call super::destructor;");
            _syntax.AppendLine("end event");
        }


        // zaznamena proměnné s get i set metodami
        private void _createProperties()
        {
            // Only properties with both a public getter and a public setter are written, as
            // INDIRECT variables whose assignment and read go to the set_ and get_ functions;
            // read-only or write-only properties are skipped.
            _syntax.AppendLine("type variables");
            foreach (var pi in _properties)
            {

                string typeNetConvert = netToPBtypeConversion(pi.PropertyType);
                MethodInfo getProp = pi.GetGetMethod();
                MethodInfo setProp = pi.GetSetMethod();
                if ((getProp != null) && (setProp != null))
                {
                    // Example: int Count becomes public INDIRECT long Count
                    // {set_Count(*value),get_Count()}.
                    _syntax.AppendLine("public INDIRECT " + typeNetConvert + " " + pi.Name + " {" + setProp.Name + "(*value)," + getProp.Name + "()}");
                }


            }
            _syntax.AppendLine("end variables");
            _syntax.AppendLine();
        }


        // zaznamena forward prototypes, nejprve konstruktor pakb ostatni metody
        private void _createforwardPrototypes()
        {
            _syntax.AppendLine();
            // Prototypes list CreateInstance overloads first, then methods, using the same
            // declarations later written for the bodies.
            _syntax.AppendLine("forward prototypes");
            // doplnim ty konstruktory
            if (!_isStaticClass)
            {
                foreach (var mi in _ctors)
                {
                    var declare = _createMethodDeclaration(mi);
                    _syntax.AppendLine(declare);
                }
            }
            // metody
            foreach (var mi in _methods)
            {
                var declare = _createMethodDeclaration(mi);
                _syntax.AppendLine(declare);
            }
            _syntax.AppendLine("end prototypes");
            _syntax.AppendLine();
        }





        // rendruje array - ref_array, data_box
        private void _renderAddParam(int citac1, ParameterInfo par)
        {
            // Emits the PB lines that push one argument onto the bridge; citac1 is the argument's
            // zero-based position, used here only to make local names unique, e.g. items_obj2 or
            // itemsconv2.
            var atrC = par.GetCustomAttribute(typeof(PBProxyTypeAttribute)) as PBProxyTypeAttribute;

            // type je u_pbx_....
            if ((atrC != null) && (atrC.InnerType == typeof(PBProxyObject)))
            {
                // For an argument typed as another proxy, a wrapper that already has an instance
                // is passed by instance name. Otherwise a null any is sent, by reference for ref
                // parameters and as an out parameter otherwise, with the .NET type name minus the
                // & marker.
                _syntax.AppendLine("if " + par.Name + ".ib_InstanceCreated then");
                _syntax.AppendLine("   iuo_bridge.of_AddParamInstance(" + par.Name + ".is_InstanceName)");
                _syntax.AppendLine("else");
                _syntax.AppendLine($"   any {par.Name}_obj{citac1}");
                _syntax.AppendLine($"   setNull({par.Name}_obj{citac1})");
                if (par.ParameterType.IsByRef)
                    _syntax.AppendLine("    iuo_bridge.of_AddRefParam(" + par.Name + "_obj" + citac1.ToString() + ", \"" + par.ParameterType.FullName.Replace("ref ", "").Replace("&", "") + "\")");
                else
                    _syntax.AppendLine("    iuo_bridge.of_AddOutParam(\"" + par.ParameterType.FullName.Replace("ref ", "").Replace("&", "") + "\")");
                _syntax.AppendLine("end if");
                return;
            }
            if ((par.ParameterType.IsByRef))
            {
                // A by-ref string carrying PBProxyTypeAttribute holds a list or DataTable encoded
                // as a string: an empty local String is passed by reference, and
                // _renderGetParametr later decodes the returned string into the PB array or data
                // box.
                if (atrC != null && par.ParameterType.Name.Contains("String"))
                {
                    if (atrC.InnerType == typeof(System.Data.DataTable) || (atrC.InnerType == typeof(List<int>))
                        || (atrC.InnerType == typeof(List<short>))
                        || (atrC.InnerType == typeof(List<string>))
                        || (atrC.InnerType == typeof(List<DateTime>))
                        || (atrC.InnerType == typeof(List<decimal>)))
                    {
                        _syntax.AppendLine($"String {par.Name}conv{citac1}");
                        _syntax.AppendLine("iuo_bridge.of_AddRefParam(" + par.Name + "conv" + citac1.ToString() + ", \"" + par.ParameterType.FullName.Replace("ref ", "").Replace("&", "") + "\")");
                    }
                    return;
                }
                else {
                    // Other ref parameters are passed directly by reference, with & stripped from
                    // the type name so the bridge gets e.g. System.Int32 for ref int.
                    _syntax.AppendLine("iuo_bridge.of_AddRefParam(" + par.Name + ", \"" + par.ParameterType.FullName.Replace("ref ", "").Replace("&", "") + "\")");
                }
                return;
            }


            // long je int32 a tak  dale - proto ten string v "of_AddParam"
            _syntax.AppendLine("iuo_bridge.of_AddParam(" + par.Name + ", \"" + par.ParameterType.FullName + "\")");


        }








        /// <summary>
        /// Writes one PB CreateInstance function for a selected constructor. It returns false when
        /// the proxy is not ready or any bridge step reports an error. Otherwise it creates a new
        /// instance under a fresh random name, replacing the name held in is_InstanceName.
        /// </summary>
        private void _createConstructorMethod(Tuple<ConstructorInfo, List<ParameterInfo>> mi)
        {
            
            var declare = _createMethodDeclaration(mi);
            _syntax.Append(declare + ";");
            _constructorTextInfo();
            _syntax.AppendLine("IF NOT ib_ready THEN");
            _syntax.AppendLine("	return false");
            _syntax.AppendLine("END IF");

            // vytvoření instance class pokud je to nutné
            if (!_classAtr.DbConnectionNeeded)
            {
                // When the class attribute does not request a connection at startup, the function
                // connects only if the PB-side _enableDbConnection flag is set.
                _syntax.AppendLine("IF _enableDbConnection THEN");
                _syntax.AppendLine("	iuo_bridge.of_DbConnect()");
                _renderChybaOznameni("false");
                _syntax.AppendLine("END IF");
            }
            _syntax.AppendLine("iuo_bridge.of_ClearParams()");
            // Starts at -1 so the first argument gets index 0.
            int citac1 = -1;
            foreach (var par in mi.Item2)
            {
                citac1++;
                _renderAddParam(citac1, par);
                _renderChybaOznameni("false");

            }
            _syntax.AppendLine("is_InstanceName = \"pbx\" + string(rand(32767))");
            _syntax.AppendLine("iuo_bridge.of_CreateInstance(is_FullClassName, is_InstanceName )");
            _renderChybaOznameni("false");
            _syntax.AppendLine("ib_InstanceCreated = true ");
            
            _syntax.AppendLine("");
            _syntax.AppendLine("return ib_InstanceCreated");
            _syntax.AppendLine("end function");
        }

        /// <summary>
        /// Writes the PB function (non-void) or subroutine (void) that forwards one .NET method
        /// through the bridge. It declares and nulls the result variable, checks ib_ready,
        /// optionally connects to the database and selects the instance or class. It then pushes
        /// the arguments, runs the method by its .NET name, converts the result, copies ref
        /// arguments back and returns. Every early return yields the null result, or nothing for a
        /// subroutine.
        /// </summary>
        private void _createMethod(Tuple<MethodInfo, List<ParameterInfo>> mi)
        {
            
            // vytvoření deklarace metody
            var declare = _createMethodDeclaration(mi);
            _syntax.Append(declare + ";");
            _methodTextInfo();
            string nvname = string.Empty;
            string typeP = string.Empty;
            if (mi.Item1.ReturnType.Name != "Void")
            {
                typeP = netToPBtypeConversion(mi.Item1.ReturnType);
                // The result variable name follows the PB prefix convention: Int32 gives
                // ll_result, String gives ls_result, Int32[] gives lal_result[]; a type without a
                // prefix gives plain result.
                nvname = netToPBtypeConversionPrefix(mi.Item1.ReturnType) + "result" + netToPBtypeConversionPostfix(mi.Item1.ReturnType);
                _syntax.AppendLine(typeP + " " + nvname);
                _syntax.AppendLine("any la_any");
                _syntax.AppendLine();
            }
            if (nvname != string.Empty)
            {
                // SetNull first, so every early return below hands back null rather than an unset
                // value.
                _syntax.AppendLine("SetNull(" + nvname + ")");
            }
            _syntax.AppendLine("IF NOT ib_ready THEN");
            _syntax.AppendLine("	return " + nvname);
            _syntax.AppendLine("END IF");

            // vytvoření instance class pokud je to nutné
            if (!_classAtr.DbConnectionNeeded)
            {
                _syntax.AppendLine("IF _enableDbConnection THEN");
                _syntax.AppendLine("	iuo_bridge.of_DbConnect()");
                _renderChybaOznameni(nvname);
                _syntax.AppendLine("END IF");
            }
            // Static methods load the class by name; instance methods need an instance from the
            // constructor event or CreateInstance, and otherwise return.
            if (mi.Item1.IsStatic)
            {
                _syntax.AppendLine("iuo_bridge.of_LoadClass(is_FullClassName)");
            }
            else
            {
                _syntax.AppendLine("IF ib_InstanceCreated THEN");
                _syntax.AppendLine("	iuo_bridge.of_SetCurrentInstance(is_InstanceName)");
                _syntax.AppendLine("ELSE");
                // toto není notifikace jestliže se jedná o property
                if ((!mi.Item1.Name.StartsWith("get_")) && (!mi.Item1.Name.StartsWith("set_")))
                {
                    // Accessors (get_/set_) return without this error message when there is no
                    // instance.
                    _syntax.AppendLine("	of_chyba(\"Není vytvořena instance třídy, není nastaveno [PBProxyClassAttribute(AutoInstantiate = true)] ani nebylo voláno u_pbx.of_CreateInstance()\")");
                    
                }
                _syntax.AppendLine("	return " + nvname);

                _syntax.AppendLine("END IF");
            }
            _renderChybaOznameni(nvname);
            // Arguments from a previous call are cleared before the new ones are pushed in
            // parameter order.
            _syntax.AppendLine("iuo_bridge.of_ClearParams()");
            int citac1 = -1;
            foreach (var par in mi.Item2)
            {
                citac1++;
                _renderAddParam(citac1, par);
                _renderChybaOznameni(nvname);

            }
            
            // Only non-void methods capture the bridge's any result in la_any.
            _syntax.AppendLine((nvname != string.Empty ? "la_any=" : "") +"iuo_bridge.of_RunMethod(\"" + mi.Item1.Name + "\")");
            _renderChybaOznameni(nvname);
            // The any result is converted with the bridge helper matching the PB type chosen by
            // netToPBtypeConversion; e.g. Decimal maps to decimal and of_decimal, DateTime to date
            // and of_date. Types mapped to any are copied directly, keeping null.
            if (!string.IsNullOrEmpty(nvname))
            {

                if (typeP == "string")
                {
                    _syntax.AppendLine(nvname + "=iuo_bridge.of_string(la_any)");
                }
                else if (typeP == "boolean")
                {
                    _syntax.AppendLine(nvname + "=iuo_bridge.of_boolean(la_any)");
                }
                else if (typeP == "decimal")
                {
                    _syntax.AppendLine(nvname + "=iuo_bridge.of_decimal(la_any)");
                }
                else if (typeP == "long" || typeP == "int" || typeP == "short" || typeP == "byte")
                {
                    _syntax.AppendLine(nvname + "=iuo_bridge.of_number(la_any)");
                }

                else if (typeP == "date")
                {
                    _syntax.AppendLine(nvname + "=iuo_bridge.of_date(la_any)");
                }
                else if (typeP == "datetime")
                {
                    _syntax.AppendLine(nvname + "=iuo_bridge.of_datetime(la_any)");
                }
                else
                {
                    _syntax.AppendLine("IF isNull(la_any) THEN");
                    _syntax.AppendLine("	SetNull(" + nvname + ")");
                    _syntax.AppendLine("ELSE");
                    _syntax.AppendLine("	" + nvname + "=la_any");
                    _syntax.AppendLine("END IF");
                }
            

                }
            _syntax.AppendLine("");
            // Ref parameters are read back after the call. citac2 counts every parameter, not only
            // ref ones, so it equals the bridge index each argument received when pushed in the
            // same order.
            int citac2 = -1;
            foreach (var par in mi.Item2)
            {
                citac2++;
                if ((par.ParameterType.IsByRef))
                {
                    _renderGetParametr(citac2, par, nvname);
                }
            }

            if (mi.Item1.ReturnType.Name != "Void")
            {
                _syntax.AppendLine("return " + nvname);
            }
            // The closing keyword must match the declaration chosen in _createMethodDeclaration;
            // both depend on whether the return type is Void.
            _syntax.AppendLine("end " + (mi.Item1.ReturnType.Name == "Void" ? "subroutine" : "function"));
        }




        /// <summary>
        /// reset po provedení volání zpět na PB stranu
        /// </summary>
        private void _renderGetParametr(int citac, ParameterInfo par, string navratova)
        {

            // Emits the PB lines that copy a ref argument back from the bridge after the call.
            // citac is the parameter's index in the bridge's list, and navratova is the value
            // returned when an error is found. The getter used depends first on
            // PBProxyTypeAttribute, then on substrings of the .NET type name.
            Type typpar = null;
            PBProxyTypeAttribute pbtype = par.GetCustomAttribute(typeof(PBProxyTypeAttribute)) as PBProxyTypeAttribute;
            if (pbtype != null)
            {
                typpar = pbtype.InnerType;
                // vytvoření proměnné 
                _syntax.AppendLine($"String {par.Name}pom{citac}");
            }
            // For string-encoded values, the returned string is fetched into the helper variable
            // and decoded into the PB array (long, int, string, Date, decimal) or the uo_data_box,
            // matching the declaration from _parameterDeclaration.
            if ((par.ParameterType.Name.Contains("String&")) && (pbtype != null))
            {

                _syntax.AppendLine($"{par.Name}pom{citac}=iuo_bridge.of_getparamstring({citac})");
                if ((typpar == typeof(List<int>)))
                {
                    _syntax.AppendLine($"of_createArrayofLongs({par.Name}pom{citac}, ref {par.Name}[])");
                    // param pomocný
                }
                else if ((typpar == typeof(List<short>)))
                {
                    _syntax.AppendLine($"of_createArrayofInts({par.Name}pom{citac}, ref {par.Name}[])");
                    // param pomocný
                }
                else if ((typpar == typeof(List<string>)))
                {
                    _syntax.AppendLine($"of_createArrayofStrings({par.Name}pom{citac}, ref {par.Name}[])");
                    // param pomocný
                }
                else if ((typpar == typeof(List<DateTime>)))
                {
                    _syntax.AppendLine($"of_createArrayofDates({par.Name}pom{citac}, ref {par.Name}[])");
                    // param pomocný
                }
                else if ((typpar == typeof(List<decimal>)))
                {
                    _syntax.AppendLine($"of_createarrayofDecimals({par.Name}pom{citac}, ref {par.Name}[])");
                    // param pomocný
                }
                else if ((typpar == typeof(System.Data.DataTable)))
                {
                    _syntax.AppendLine($"of_createDS({par.Name}pom{citac}, ref {par.Name})");
                }

            }
            else if ((pbtype != null) && (pbtype.InnerType == typeof(PBProxyObject)))
            {
                // A proxy-typed argument is created as u_pbx_ plus the type name if still null,
                // then attached to the instance the .NET side placed in that parameter, under a
                // new random instance name.
                _syntax.AppendLine("if isNull(" + par.Name + ") then");
                _syntax.AppendLine("   " + par.Name + " = create u_pbx_" + par.ParameterType.Name);
                _syntax.AppendLine("end if");
                _syntax.AppendLine($"string ls_InstanceName{citac} = \"pbx\" + string(rand(32767))");
                _syntax.AppendLine($"if iuo_bridge.of_InstanceFromParameter({citac}, ls_InstanceName{citac}) then");
                _syntax.AppendLine($"   {par.Name}.of_AttachToInstance(ls_InstanceName{citac})");
                _syntax.AppendLine("end if");
                _renderChybaOznameni(navratova);
            }
            // pole
            else if ((par.ParameterType.Name.Contains("[]")))
            {
                // The checks run in order on the by-ref type name: any name with [] goes to
                // of_getparam first, String& to of_getparamstring, and Int32& or Int16& both to
                // of_getparamnumber.
                _syntax.AppendLine($"{par.Name}=iuo_bridge.of_getparam({citac})");
            }
            else if ((par.ParameterType.Name.Contains("String")))
            {
                _syntax.AppendLine($"{par.Name}=iuo_bridge.of_getparamstring({citac})");
            }
            else if ((par.ParameterType.Name.Contains("DateTime")))
            {
                _syntax.AppendLine($"{par.Name}=iuo_bridge.of_getparamdate({citac})");
            }
            else if ((par.ParameterType.Name.Contains("Int")) || (par.ParameterType.Name.Contains("Long")) || (par.ParameterType.Name.Contains("Short")))
            {
                _syntax.AppendLine($"{par.Name}=iuo_bridge.of_getparamnumber({citac})");
            }
            else if ((par.ParameterType.Name.Contains("Decimal")))
            {
                _syntax.AppendLine($"{par.Name}=iuo_bridge.of_getparamdecimal({citac})");
            }
            _renderChybaOznameni(navratova);
            _syntax.AppendLine("");

        }

        // vytvoření syntaxe pro datovy box z json
        private string createDataBoxSyntax(string structure)
        {
            // Turns a JSON object mapping field names to .NET type names into a field list joined
            // by |, e.g. {"Name":"System.String","Age":"System.Int32"} gives Name,string|Age,long.
            // Type.GetType resolves the names, so they must be loadable from here.
            string result = string.Empty;
            // naparsování json
            Dictionary<string, string> my_dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(structure);
            foreach (KeyValuePair<string, string> kvp in my_dict)
            {
                result = result + kvp.Key + "," + netToPBtypeConversion(Type.GetType(kvp.Value));
                result += "|";
            }
            // poslední shodím
            result = result.Substring(0, result.Length - 1);
            return result;

        }


        /// <summary>
        /// Banner comment placed in each generated CreateInstance body, stamped with the local
        /// generation time, so each generation rewrites it.
        /// </summary>
        private void _constructorTextInfo()
        {

            _syntax.AppendLine("//©***************************************************************************************©");
            _syntax.AppendLine("//*                                                                                       *");
            _syntax.AppendLine("//* Example Software s.r.o.                                                          main *");
            _syntax.AppendLine("//*                                                                                       *");
            _syntax.AppendLine("//*****************************************************************************************");
            _syntax.AppendLine("//* Vytvoří instanci třídy v KsNetBridge.dll pod názvem is_instanceName, ");
            _syntax.AppendLine("//* při volání nestatických metod se na začátku nastaví v KSNetBridge jako aktivní instance");
            _syntax.AppendLine("//* instance s názvem is_instancename a nevytváří se znova instace, je tak možné volat více");
            _syntax.AppendLine("//* metod jedné a tatéž instance.");
            _syntax.AppendLine("//*");
            _syntax.AppendLine("//* AB 16.6.2023 Automaticky generováno. Je naprosto marné tady něco měnit. ");
            _syntax.AppendLine("//* Dřív nebo pozděj to bude ztraceno.");
            _syntax.AppendLine("//*");
            _syntax.AppendLine("//*");
            _syntax.AppendLine("//* Datum generování: " + DateTime.Now.ToString());
            _syntax.AppendLine("//*");
            _syntax.AppendLine("//*****************************************************************************************");


        }

        /// <summary>
        /// Same banner without the instance description, used in method bodies and in the create
        /// and destroy events.
        /// </summary>
        private void _methodTextInfo()
        {
            _syntax.AppendLine("//©***************************************************************************************©");
            _syntax.AppendLine("//*                                                                                       *");
            _syntax.AppendLine("//* Example Software s.r.o.                                                          main *");
            _syntax.AppendLine("//*                                                                                       *");
            _syntax.AppendLine("//*****************************************************************************************");
            _syntax.AppendLine("//*");
            _syntax.AppendLine("//*");
            _syntax.AppendLine("//* CD 8.6.2020 Automaticky generováno. Je naprosto marné tady něco měnit. ");
            _syntax.AppendLine("//* Dřív nebo pozděj to bude ztraceno.");
            _syntax.AppendLine("//*");
            _syntax.AppendLine("//*");
            _syntax.AppendLine("//* Datum generování: " + DateTime.Now.ToString());
            _syntax.AppendLine("//*");
            _syntax.AppendLine("//*****************************************************************************************");


        }


        private void _createConstructors()
        {
            // doplnim ty konstruktory
            foreach (var mi in _ctors)
            {
                // Bodies follow the prototypes in the same order: constructors first, then
                // methods.
                _createConstructorMethod(mi);

            }
        }

        private void _createMethods()
        {
            foreach (var mi in _methods)
            {
                _createMethod(mi);

            }
        }
      



        // vrací deklaraci pro proxy objekt metody - toto funguje jsou  zde i netvytvorene a netypovane datove typy
        private string _parameterDeclaration(ParameterInfo pri)
        {
            // Builds one PB parameter declaration. By-ref strings marked with PBProxyTypeAttribute
            // become ref arrays or ref uo_data_box depending on InnerType, with ref string as
            // fallback. Proxy-typed parameters become ref u_pbx_ plus the type name. Everything
            // else goes through netToPBtypeConversion, which adds ref for & types, plus [] for
            // arrays.
            string prmname = pri.Name;
            Type typ = pri.ParameterType;

            Object pba = pri.GetCustomAttribute(typeof(PBProxyTypeAttribute));
            PBProxyTypeAttribute pbtype = pba as PBProxyTypeAttribute;

            if ((typ.Name.Contains("String&")) && (pbtype != null))
            {
                if (pbtype.InnerType == typeof(List<int>))
                {
                    // Example: ref string ids marked with PBProxyTypeAttribute(typeof(List<int>))
                    // is declared as ref long ids[].
                    return "ref long " + prmname + "[]";
                }
                else if (pbtype.InnerType == typeof(List<short>))
                {
                    return "ref int " + prmname + "[]";
                }
                else if (pbtype.InnerType == typeof(List<string>))
                {
                    return "ref string " + prmname + "[]";
                }
                else if (pbtype.InnerType == typeof(List<DateTime>))
                {
                    return "ref Date " + prmname + "[]";
                }
                else if (pbtype.InnerType == typeof(List<decimal>))
                {
                    return "ref decimal " + prmname + "[]";
                }
                else if (pbtype.InnerType == typeof(System.Data.DataTable))
                {
                    return "ref uo_data_box " + prmname;
                }
                return "ref string " + prmname;

            }
            else if ((pbtype != null) && (pbtype.InnerType == typeof(PBProxyObject)))
            {
                return "ref u_pbx_" + typ.Name + " " + prmname;

            }
            // Example: ref int count gives ref long count, and string[] names gives string
            // names[].
            return netToPBtypeConversion(typ) + " " + prmname + netToPBtypeConversionPostfix(typ);

        }

        // pro metody a pro konstruktor
        private string _createMethodDeclaration(Tuple<MethodInfo, List<ParameterInfo>> mi)
        {

            // Example: void Save(string name) gives public subroutine Save(string name), and int
            // Count(decimal[] values) gives public function long Count(decimal values[]).
            StringBuilder strparam = new StringBuilder();
            if (mi.Item1.ReturnType.Name == "Void")
            {
                strparam.Append("public subroutine " + mi.Item1.Name + "(");
            }
            else
            {
                strparam.Append("public function " + netToPBtypeConversion(mi.Item1.ReturnType) + " " + mi.Item1.Name + "(");
            }

            for (int i = 0; i < mi.Item2.Count; i++)
            {
                ParameterInfo pri = mi.Item2[i];
                strparam.Append(_parameterDeclaration(pri));
                if (i + 1 < mi.Item2.Count)
                {
                    strparam.Append(",");
                }
            }
            strparam.Append(")");
            return strparam.ToString();
        }

        private string _createMethodDeclaration(Tuple<ConstructorInfo, List<ParameterInfo>> mi)
        {

            StringBuilder strparam = new StringBuilder();
            // Every constructor overload becomes a PB function CreateInstance returning boolean,
            // differing only in parameters.
            strparam.Append("public function boolean CreateInstance(");

            for (int i = 0; i < mi.Item2.Count; i++)
            {
                ParameterInfo pri = mi.Item2[i];
                strparam.Append(_parameterDeclaration(pri));
                if (i + 1 < mi.Item2.Count)
                {
                    strparam.Append(",");
                }
            }
            strparam.Append(")");
            return strparam.ToString();
        }


        /// <summary>
        /// Appended after each bridge call: on error the message goes to of_chyba and the generated
        /// code returns ret_val, which is "" in events and subroutines, "false" in CreateInstance
        /// and the result variable in functions.
        /// </summary>
        private void _renderChybaOznameni(string ret_val)
        {

            _syntax.AppendLine("IF iuo_bridge.of_IsError() THEN");
            _syntax.AppendLine("	of_chyba(iuo_bridge.of_getlasterror())");
            _syntax.AppendLine("	return " + ret_val);
            _syntax.AppendLine("END IF");
        }

        //  PB datove typy
        // 1. String
        // 2. Boolean
        // 3. DateTime
        // 4. Int32
        // 5. Int16
        // 6. Decimal
        private string netToPBtypeConversion(Type typ)
        {
            // Maps String to string, Boolean to boolean, DateTime to date, Int32 to long, Int16 to
            // int, Decimal to decimal and anything else to any. A & marker becomes a ref prefix,
            // and [] is dropped so arrays get the element type; callers append [] where needed.
            string FullName = typ.Name;
            if (FullName.StartsWith("System.Nullable`1[") && FullName.EndsWith("]"))
            {
                FullName = FullName.Substring(18, FullName.Length - 19);
            }
            else if (typ.FullName.StartsWith("System.Nullable`1[[") && typ.FullName.Contains(","))
            {
                // Nullable types are unwrapped from the full name:
                // System.Nullable`1[[System.Int32, ...]] is cut from index 19 to the first comma,
                // giving System.Int32, then the System. prefix is removed, leaving Int32 and so
                // long.
                FullName = typ.FullName.Substring(19, typ.FullName.IndexOf(',') - 19);
                if (FullName.StartsWith("System."))
                {
                    FullName = FullName.Substring(7);
                }
            }

            string by_ref = string.Empty;
            if (FullName.Contains("&"))
            {
                by_ref = "ref ";
            }
            FullName = FullName.Replace("&", "");
            FullName = FullName.Replace("[]", "");
            if (FullName == "String")
            {
                return by_ref + "string";
            }
            else if (FullName == "Boolean")
            {
                return by_ref + "boolean";
            }
            else if (FullName == "DateTime")
            {
                return by_ref + "date";
            }
            else if (FullName == "Int32")
            {
                return by_ref + "long";
            }
            else if (FullName == "Int16")
            {
                return by_ref + "int";
            }
            else if (FullName == "Decimal")
            {
                return by_ref + "decimal";
            }
            else 
            {
                return by_ref + "any";
            }



        }

        // pripdona prefix pro proměnné v PB pro návratové hodnoty
        private string netToPBtypeConversionPrefix(Type typ)
        {
            // Prefix for the generated result variable; arrays get an extra a, e.g. String[] gives
            // las_. Unlisted types return an empty prefix.
            string FullName = typ.Name;
            FullName = FullName.Replace("&", "");
            if (FullName == "String")
            {
                return "ls_";
            }
            else if (FullName == "Boolean")
            {
                return "lb_";
            }
            else if (FullName == "DateTime")
            {
                return "ld_";
            }
            else if (FullName == "Int32")
            {
                return "ll_";
            }
            else if (FullName == "Int16")
            {
                return "li_";
            }
            else if (FullName == "Decimal")
            {
                return "ldc_";
            }
            /// PRO POLE
            else if (FullName == "String[]")
            {
                return "las_";
            }
            else if (FullName == "Boolean[]")
            {
                return "lab_";
            }
            else if (FullName == "DateTime[]")
            {
                return "lad_";
            }
            else if (FullName == "Int32[]")
            {
                return "lal_";
            }
            else if (FullName == "Int16[]")
            {
                return "lai_";
            }
            else if (FullName == "Decimal[]")
            {
                return "ladc_";
            }

            return string.Empty;
        }



        // vrací post fix pro PB referenci, reference na pole je private
        private string netToPBtypeConversionPostfix(Type typ)
        {
            // In PB an array is declared with [] after the variable name, which this supplies.
            if (typ.Name.Contains("[]"))
            {
                return "[]";
            }
            return string.Empty;
        }

        private bool _isRefParameter(Type typ)
        {
            return typ.IsByRef;
        }


    }

}
