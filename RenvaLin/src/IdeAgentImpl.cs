/*
 * Runs a loopback TCP server inside the Visual Studio extension so the profiler UI can ask the IDE
 * to open a class, field or method in the editor; it can also start that UI. The constructor opens
 * the listener on a free port and names a marker file after that port. Each accepted connection
 * carries one request, which is dispatched by packet code to a probe reply or to navigation.
 * Navigation parses the class name into a namespace and nested-type parts, searches the solution's
 * project code models for a source type and member, falls back to NavigationHelper, and answers 1
 * or 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using EnvDTE;

namespace RenvaLin
{
    class IdeAgentImpl
    {
        /// <summary>
        /// The request codes are the cases of dispatchRequest, and each response code heads the
        /// reply to its request.
        /// </summary>
        private const int PROBE = Protocol.PACKET_IDE_PROBE_REQ;
        private const int PROBE_RESPONSE = Protocol.PACKET_IDE_PROBE_RESP;
        private const int NAVIGATE = Protocol.PACKET_IDE_NAVIGATE_EXT_REQ;
        private const int NAVIGATE_RESPONSE = Protocol.PACKET_IDE_NAVIGATE_RESP;

        /// <summary>
        /// Cached profiler.exe path from findProfilerExePath; a failed lookup leaves it null, so
        /// the registry is read again on the next launch.
        /// </summary>
        private static string ourProfilerExePath = null;

        /// <summary>
        /// Any exception from construction is only logged and does not reach the caller. The new
        /// instance is not stored; afterwards it is reached only through the accept callback
        /// registered in runServer.
        /// </summary>
        public static void init(VSPlugin plugin)
        {
            try {
                new IdeAgentImpl(plugin);
            } catch (Exception ex) {
                Logger.log(ex);
            }
        }

        private VSPlugin myPlugin;

        /// <summary>
        /// A port of 0 means runServer failed, and then no marker file is created. Otherwise the
        /// marker is named after the port; a failure to create or write it is only logged, and the
        /// server keeps running.
        /// </summary>
        private IdeAgentImpl(VSPlugin plugin) {
            Asserts.notNull(plugin);
            myPlugin = plugin;
            int port = runServer();
            if (port == 0) {
                return;
            }
            Logger.log("using port " + port);

            try {
                MarkerFile markerFile = MarkerFiles.createMarker(MarkerFiles.IDE_PLUGIN_PREFIX, port);
                markerFile.write("TordaZa.VSPlugin.2016.2.45.0");
            } catch (Exception e) {
                Logger.log(e);
            }
        }

        /// <summary>
        /// Normalizes the names, then picks class or field navigation when no method name was sent
        /// and method navigation otherwise. In both cases the code-model search runs first, and
        /// NavigationHelper is tried only when that search returns false.
        /// </summary>
        private bool processNavigate(String fullQualifiedClassName, String fieldName, String methodName, String[] parameterTypes)
        {
            // Cuts the name at the first "/<>c__DisplayClass" segment so the enclosing type is
            // searched, e.g. "Ns.Foo/<>c__DisplayClass2_0" becomes "Ns.Foo".
            int i = fullQualifiedClassName.IndexOf("/<>c__DisplayClass");
            if (i != -1)
            {
                fullQualifiedClassName = fullQualifiedClassName.Substring(0, i);        
            }

            // For a name starting with "<", the regex keeps the text between that "<" and the
            // first ">", e.g. "<Run>b__0" becomes "Run"; with no ">" the match is empty.
            if (methodName != null && methodName.StartsWith("<"))
            {
                //local function
                methodName = Regex.Match(methodName, @"(?<=^<)[^>]*(?=>)").Value;
            }

            if (methodName == null) {
                return navigateToClass(fullQualifiedClassName, fieldName) ||
                       navigateToClassInObjectBrowser(fullQualifiedClassName, fieldName);
            }

            return navigateToMethod(fullQualifiedClassName, methodName, parameterTypes) ||
                   navigateToMethodInObjectBrowser(fullQualifiedClassName, methodName, parameterTypes);
        }

        /// <summary>
        /// Listens on the loopback address with port 0 so the system assigns a free port, which is
        /// read back from LocalEndpoint. Any failure returns 0; an assigned port is never 0, so the
        /// constructor can treat 0 as failure.
        /// </summary>
        private int runServer() {
            try {
                Logger.log("Starting server...");
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                listener.BeginAcceptTcpClient(clientAcceptCallback, listener);
                return ((IPEndPoint) listener.LocalEndpoint).Port;
            } catch (Exception e) {
                Logger.log("Unable to start request server: " + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Handles one accepted connection: a single request is read and answered, then the client
        /// and its stream are disposed.
        /// </summary>
        private void clientAcceptCallback(IAsyncResult res)
        {
            TcpListener listener = (TcpListener) res.AsyncState;
            // The next accept is queued before this connection is served, so further connections
            // can be accepted while this one is being handled.
            listener.BeginAcceptTcpClient(clientAcceptCallback, listener);
            try
            {
                using (TcpClient client = listener.EndAcceptTcpClient(res))
                using (NetworkStream stream = client.GetStream())
                {
                    try
                    {
                        dispatchRequest(stream);
                    }
                    catch (Exception e)
                    {
                        // A failing request is answered with an error packet that carries the
                        // exception message; if even that write fails, the outer catch logs it as
                        // a warning.
                        Packet.writeError(stream, e.Message);
                        Logger.log(e.ToString());
                    }
                }
            } catch (Exception e) {
                Logger.log("Warning: " + e.Message);
            }
        }

        /// <summary>
        /// Reads one packet code and answers it; an unknown code gets an error that points to a
        /// version mismatch. The flush at the end sends whatever the handler wrote, including the
        /// error packets written by processNavigate.
        /// </summary>
        private void dispatchRequest(NetworkStream stream)
        {
            int packetCode = Packet.readHeader(stream);
            switch (packetCode)
            {
                case PROBE:
                    processProbe(stream);
                    break;

                case NAVIGATE:
                    processNavigate(stream);
                    break;

                default:
                    Packet.writeError(stream, "Unknown packet type: " + packetCode +
                                              ". Reason: plugin and profiler UI version mismatch");
                    break;
            }
            Packet.flush(stream);
        }

        private static void processProbe(NetworkStream stream) {
            Packet.writeHeader(stream, PROBE_RESPONSE);
        }

        /// <summary>
        /// Reads the navigate request fields in wire order: the class, field and method names, a
        /// return type and a modifiers int that are read and discarded, a parameter count, and then
        /// that many parameter type strings.
        /// </summary>
        private void processNavigate(NetworkStream stream) {
            String className = Packet.readString(stream);
            String fieldName = Packet.readString(stream);
            String methodName = Packet.readString(stream);
            String returnTypeUnused = Packet.readString(stream);
            int modifiersUnused = Packet.readInt(stream);
            int parameterCount = Packet.readInt(stream);
            // A negative count is answered with an error packet instead of a navigate response.
            if (parameterCount < 0) {
                Packet.writeError(stream, "parameterCount: " + parameterCount);
                return;
            }
            List<String> parameterTypeList = new List<String>();
            for (int i = 0; i < parameterCount; i++)
            {
                parameterTypeList.Add(Packet.readStringNotNull(stream));
            }
            String[] parameterTypes = parameterTypeList.ToArray();

            // The className check comes only after all fields are read; on null, an error packet
            // replaces the response.
            if (className == null) {
                Packet.writeError(stream, "className is null");
                return;
            }

            // The response is the NAVIGATE_RESPONSE header followed by 1 when something was shown
            // and 0 otherwise.
            bool result = processNavigate(className, fieldName, methodName, parameterTypes);
            Packet.writeHeader(stream, NAVIGATE_RESPONSE);
            Packet.writeInt(stream, result ? 1 : 0);
        }

        /// <summary>
        /// Keeps the six listed primitive type names and maps every other name, null included, to
        /// "System.Object". Lenient matching therefore tells these primitives apart from each other
        /// and from everything else, but nothing more.
        /// </summary>
        private String convertNonPrimitiveTypeToObject(String type)
        {
            if ("System.Boolean".Equals(type))
            {
                return type;
            }
            if ("System.Byte".Equals(type))
            {
                return type;
            }
            if ("System.Double".Equals(type))
            {
                return type;
            }
            if ("System.Int32".Equals(type))
            {
                return type;
            }
            if ("System.Int64".Equals(type))
            {
                return type;
            }
            if ("System.IntPtr".Equals(type))
            {
                return type;
            }
            return "System.Object";
        }

        /// <summary>
        /// Strict mode compares the strings exactly. Lenient mode compares the mapped names, so
        /// "System.String" and "Ns.Foo" are equal (both become "System.Object"), while
        /// "System.Int32" and "System.Int64" are not.
        /// </summary>
        private bool isTypeEqual(String type1, String type2, bool strict)
        {
            if (strict)
            {
                return type1 == type2;
            }

            String type1obj = convertNonPrimitiveTypeToObject(type1);
            String type2obj = convertNonPrimitiveTypeToObject(type2);

            return type1obj.Equals(type2obj);

        }

        /// <summary>
        /// Finds the class in the solution code model, then a member that matches the method name,
        /// generic arity and parameter types, and shows it. If nothing is shown, it falls back to
        /// the last name match and then to the class itself. It returns false only when the class
        /// is not found or the final tryToShow fails.
        /// </summary>
        private bool navigateToMethod(String fullQualifiedClassName, String methodName, String[] parameterTypes)
        {
            // These exceptions are not caught on the way up; they reach clientAcceptCallback,
            // which reports the message to the client as an error packet.
            if (fullQualifiedClassName == null) {
                throw new IOException("fullQualifiedClassName cannot be null");
            }
            if (methodName == null) {
                throw new IOException("methodName cannot be null");
            }
            if (parameterTypes == null) {
                throw new IOException("parameterTypes cannot be null");
            }
            for (int i = parameterTypes.Length - 1; i >= 0; i--) {
                if (parameterTypes[i] == null) {
                    throw new IOException("parameter type is null at " + i);
                }
            }

            // create may replace methodName with a local function name found in the class name, so
            // it runs before methodName is inspected below.
            ClassNameToShow classNameToShow = ClassNameToShow.create(fullQualifiedClassName, ref methodName);
            EnvDTE.CodeType classCodeType = findClassCodeType(classNameToShow);


            if (classCodeType == null) {
                return false;
            }

            bool isStaticInit = false;
            // The names ".ctor" and ".cctor" are looked up under the innermost type name; ".cctor"
            // also sets isStaticInit so that only static functions match.
            if (methodName == ".ctor")
            {
                methodName = classNameToShow.ConstructorName;
            }
            else if (methodName == ".cctor")
            {
                isStaticInit = true;
                methodName = classNameToShow.ConstructorName;
            }

            String propName = null;
            // An accessor name selects a property, e.g. "get_Count" gives propName "Count". Such a
            // property is only recorded as exactMatch and is shown after the loop.
            if (methodName.StartsWith("get_") || methodName.StartsWith("set_"))
            {
                propName = methodName.Substring(4);
            }
            // A generic method name gives its arity by counting commas, e.g. "Map<T,U>" gives 2
            // and "Map<T>" gives 1. The bracketed part is removed before the name is compared.
            int bracketPos = methodName.IndexOf('<');
            int expectedNumberOfSpecialization;
            if (bracketPos == -1)
            {
                expectedNumberOfSpecialization = 0;
            }
            else
            {
                expectedNumberOfSpecialization = methodName.Split(',').Length;
                methodName = methodName.Substring(0, bracketPos);
            }

            String operatorName = null;
            EnvDTE.CodeElement exactMatch = null;
            // Round 0 is strict: the member's name after the class prefix must equal methodName,
            // and parameter types must match exactly. Round 1 compares the short Name and uses the
            // lenient type match. The first member that matches and can be shown ends the search.
            for (int round = 0; round < 2; round++) {
                bool strict = (round == 0);
                foreach (EnvDTE.CodeElement element in classCodeType.Members)
                {
                    if (propName != null && element.Kind == vsCMElement.vsCMElementProperty)
                    {
                        if (element.Name == propName)
                        {
                            exactMatch = element;
                        }
                    } else if (element.Kind == vsCMElement.vsCMElementFunction)
                    {
                        EnvDTE.CodeFunction fun = (EnvDTE.CodeFunction) element;
                        // Operator members are matched by display name instead: e.g. "op_Addition"
                        // is converted once to "operator +", and that text must prefix the
                        // member's name after the class prefix.
                        bool isOperator = (fun.FunctionKind & vsCMFunction.vsCMFunctionOperator) != 0;
                        if (isOperator)
                        {
                            if (operatorName == null)
                            {
                                operatorName = convertOperatorMethodName(methodName);
                            }
                            String memberName = cutPrefix(element.FullName, classCodeType.FullName + ".");
                            if (!memberName.StartsWith(operatorName))
                            {
                                continue;
                            }
                        } else if (strict) {
                            if (methodName != cutPrefix(element.FullName, classCodeType.FullName + ".")) {
                                continue;
                            }
                        } else if (element.Name != methodName) {
                            continue;
                        }
                        // When the request named a generic arity, the member's name after the
                        // class prefix must have the same comma count, e.g. 2 for "Map<T, U>".
                        if (expectedNumberOfSpecialization > 0 &&
                            expectedNumberOfSpecialization != cutPrefix(element.FullName, classCodeType.FullName + ".").Split(',').Length)
                        {
                            continue;
                        }

                        // For ".cctor", only members flagged vsCMFunctionShared are kept.
                        if (isStaticInit && (fun.FunctionKind & vsCMFunction.vsCMFunctionShared) == 0)
                        {
                            continue;
                        }

                        // Any member that passes the name checks is remembered, even with the
                        // wrong parameters, so the fallback after the loop can still show the last
                        // one found.
                        exactMatch = element;
                        // Parameters are compared pairwise in order, and only when the counts
                        // match. A match that tryToShow cannot open lets the search continue.
                        if (fun.Parameters.Count == parameterTypes.Length)
                        {
                            int i = 0;
                            bool foundMatch = true;
                            foreach (EnvDTE.CodeElement pElement in fun.Parameters)
                            {
                                EnvDTE.CodeParameter param = (EnvDTE.CodeParameter) pElement;
                                if (!isTypeEqual(param.Type.AsFullName, parameterTypes[i++], strict))
                                {
                                    foundMatch = false;
                                    break;
                                }
                            }
                            if (foundMatch)
                            {
                                if (tryToShow(element))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            // The fallbacks after both rounds are the remembered name match and then the class
            // declaration.
            if (exactMatch != null) {
                if (tryToShow(exactMatch))
                {
                    return true;
                }
            }
            return tryToShow((EnvDTE.CodeElement) classCodeType); // or at least class if not found
        }

        /// <summary>
        /// Shows the named field of the class, or the class itself when fieldName is null or no
        /// field matches. It returns false only when the class is not found or the last tryToShow
        /// fails.
        /// </summary>
        private bool navigateToClass(String fullQualifiedClassName, String fieldName) {
            // create takes methodName by ref; any local function name it extracts is discarded
            // here.
            String unusedStr = null;
            EnvDTE.CodeType classCodeType = findClassCodeType(ClassNameToShow.create(fullQualifiedClassName, ref unusedStr));
            if (classCodeType == null) {
                return false;
            }
            if (fieldName == null)
            {
                return tryToShow((EnvDTE.CodeElement) classCodeType);
            }

            // Only the text before the first dot is kept, e.g. "Items.Count" becomes "Items".
            int dotPos = fieldName.IndexOf('.');
            if (dotPos != -1)
            {
                fieldName = fieldName.Remove(dotPos);
            }
            String propName = null;
            // An auto-property backing field maps to its property, e.g. "<Count>k__BackingField"
            // gives propName "Count".
            if (fieldName.StartsWith("<") && fieldName.EndsWith(">k__BackingField"))
            {
                propName = fieldName.Substring(1, fieldName.IndexOf(">") - 1);          
            }

            EnvDTE.CodeElement m = null;
            // The first property or variable with the wanted name is the one shown.
            foreach (EnvDTE.CodeElement element in classCodeType.Members)
            {
                if ((propName != null && element.Kind == vsCMElement.vsCMElementProperty && propName == element.Name) || 
                    element.Kind == vsCMElement.vsCMElementVariable && element.Name.Equals(fieldName))				
                {
                    m = element;
                    break;
                }
            }
            if (m == null) {
                Logger.log("No field code type: " + fieldName);
            } else {
                if (tryToShow(m))
                {
                    return true;
                }
            }
            return tryToShow((EnvDTE.CodeElement) classCodeType); // or at least class if not found
        }

        /// <summary>
        /// A parsed class name. Part 0 is the namespace ("" when there is none), and each later
        /// part is a nested type name with its generic parameter count. Instances share the lists
        /// and differ only in the current index.
        /// </summary>
        private class ClassNameToShow 
        {
            /// <summary>
            /// Splits the name at the last dot into a namespace and a type path, then splits the
            /// type path at "/" into nested parts. E.g. "Ns.Sub.Outer/Inner&lt;T,U&gt;" gives the
            /// parts ["Ns.Sub", "Outer", "Inner"] with counts [0, 0, 2].
            /// </summary>
            public static ClassNameToShow create(String fullQualifiedClassName, ref String methodName)
            {
                if (fullQualifiedClassName == null) {
                    throw new IOException("fullQualifiedClassName cannot be null");
                }
                Logger.log("ClassNameToShow: " + fullQualifiedClassName);

                List<String> classNamesParts = new List<String> ();
                List<int> numberOfGenerics = new List<int>();
 
                String nsName;
                String clName;

                int dotPos = fullQualifiedClassName.LastIndexOf('.');
                if (dotPos == -1)
                {
                    nsName = "";
                    clName = fullQualifiedClassName;
                }
                else
                {
                    nsName = fullQualifiedClassName.Substring(0, dotPos);
                    clName = fullQualifiedClassName.Substring(dotPos+1);                    
                }

                classNamesParts.Add(nsName);
                numberOfGenerics.Add(0);

                foreach (String part in clName.Split('/'))
                {
                    int gPos = part.IndexOf('<');
                    String partName;
                    int gCount;
                    if (gPos == -1)
                    {
                        partName = part;
                        gCount = 0;
                    } else
                    {
                        partName = part.Substring(0, gPos);
                        // A part that begins with "<" is a local function: its name goes to
                        // methodName and the remaining parts are ignored.
                        if (partName.Length == 0) //local function
                        {
                            // The name is the text between the leading "<" and the first ">", e.g.
                            // "<Run>g__Local" gives "Run"; an empty name leaves methodName
                            // unchanged.
                            int q = part.IndexOf('>');
                            if (q > 0)
                            {
                                String local = part.Substring(1, q - 1);
                                if (local.Length > 0)
                                {
                                    methodName = local;
                                }
                            }
                            break;
                        }
                        // The generic count is the number of commas in the part plus one, e.g.
                        // "Inner<T,U>" gives 2.
                        gCount = part.Split(',').Length;
                    }
                    
                    classNamesParts.Add(partName);
                    numberOfGenerics.Add(gCount);
                }

                // The index starts at 1 for a name without a namespace, so the empty namespace
                // part is skipped during the tree search.
                return new ClassNameToShow(classNamesParts, numberOfGenerics, nsName.Length == 0 ? 1 : 0);
            }

            private readonly List<String> myClassNamesParts;
            private readonly List<int> myNumberOfGenerics;
            /// <summary>
            /// Position in the parts list. A value of 0 means the namespace part is being matched,
            /// which tryFindTypeInCodeElements checks directly.
            /// </summary>
            public readonly int myCurrentIndex;

            public String CurrentPart
            {
                get
                {
                    return myClassNamesParts[myCurrentIndex];
                }
            }

            /// <summary>
            /// The innermost type name, used as the member name when looking up constructors.
            /// </summary>
            public String ConstructorName
            {
                get
                {
                    return myClassNamesParts[myClassNamesParts.Count - 1];
                }
            }


            public int CurrentGenericCount
            {
                get
                {
                    return myNumberOfGenerics[myCurrentIndex];
                }
            }

            /// <summary>
            /// Set by the constructor when any part has a generic count; it makes
            /// codeTypeFromFullName walk the code element tree instead of using the plain dotted
            /// name.
            /// </summary>
            public bool withGenerics = false;

            /// <summary>
            /// Joins all parts with dots but skips the dot after an empty namespace: ["", "Outer"]
            /// gives "Outer", and ["Ns", "Outer", "Inner"] gives "Ns.Outer.Inner".
            /// </summary>
            public String getFullNameWithoutGenerics()
            {
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < myClassNamesParts.Count; i++)
                {
                    String part = myClassNamesParts[i];
                    if (builder.Length > 0)
                    {
                        builder.Append(".");
                    }
                    builder.Append(part);
                }
                return builder.ToString();
            }


            private ClassNameToShow(List<String> classNamesParts, List<int> numberOfGenerics, int currentIndex)
            {
                this.myClassNamesParts = classNamesParts;
                this.myNumberOfGenerics = numberOfGenerics;
                this.myCurrentIndex = currentIndex;

                foreach (int number in numberOfGenerics)
                {
                    if (number > 0)
                    {
                        this.withGenerics = true;
                        break;
                    }
                }
            }

            /// <summary>
            /// Returns null after the last part, which tells the tree search that the whole name
            /// has been matched.
            /// </summary>
            public ClassNameToShow advance() 
            {
                int nextIndex = myCurrentIndex + 1;
                if (nextIndex == myClassNamesParts.Count) {
                    return null;
                }
                return new ClassNameToShow(myClassNamesParts, myNumberOfGenerics, nextIndex);
            }

        }

        /// <summary>
        /// Each lookup starts with an empty visited map, so each project is searched at most once.
        /// </summary>
        private EnvDTE.CodeType findClassCodeType(ClassNameToShow className) {
            Dictionary<Project, bool> visited = new Dictionary<Project, bool>();
            return findCodeType(myPlugin.getApplicationObject().Solution.Projects, visited, className);
        }

        /// <summary>
        /// Any exception from the code model counts as not found.
        /// </summary>
        private EnvDTE.CodeType codeTypeFromFullName(CodeModel codeModel, ClassNameToShow className)
        {
            try
            {
                return className.withGenerics ? 
                       tryFindTypeInCodeElements(codeModel.CodeElements, className) : 
                       codeModel.CodeTypeFromFullName(className.getFullNameWithoutGenerics());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Depth-first search of one project: its own code model first, then the subprojects of its
        /// items, then the collection the project belongs to. The visited map keeps these links
        /// from entering the same project twice. Only types whose InfoLocation is the project are
        /// returned, so types known only from references are passed over.
        /// </summary>
        private EnvDTE.CodeType findInProject(Project project, Dictionary<Project, bool> visited, ClassNameToShow className) {
            if (project == null || visited.ContainsKey(project)) {
                return null;
            }
            visited.Add(project, true);

            CodeModel codeModel = project.CodeModel;
            if (codeModel != null) {
                try
                {
                    EnvDTE.CodeType desiredCodeType = codeTypeFromFullName(codeModel, className);
                    if (desiredCodeType != null && desiredCodeType.InfoLocation == vsCMInfoLocation.vsCMInfoLocationProject)
                    {
                        return desiredCodeType;
                    }
                } catch {}
            }
            foreach (ProjectItem item in project.ProjectItems) {
                if (item != null)
                {
                    EnvDTE.CodeType subType = findInProject(item.SubProject, visited, className);
                    if (subType != null && subType.InfoLocation == vsCMInfoLocation.vsCMInfoLocationProject) {
                        return subType;
                    }
                }
            }
            // The collection search goes over sibling projects; those already visited return null
            // at once.
            return findCodeType(project.Collection, visited, className);
        }

        private EnvDTE.CodeType findCodeType(Projects projects, Dictionary<Project, bool> visited, ClassNameToShow className) {
            if (projects == null) {
                return null;
            }
            // Projects.Item is 1-based, hence i + 1; a project that throws is logged and skipped.
            for (int i = 0; i < projects.Count; i++) {
                try
                {
                    Project project = projects.Item(i + 1);
                    EnvDTE.CodeType result = findInProject(project, visited, className);
                    if (result != null)
                    {
                        return result;
                    }
                } catch (Exception e) {
                    Logger.log(e);
                }

            }
            return null;
        }

        /// <summary>
        /// Walks the code elements using the cursor in className. At index 0 it descends through
        /// namespaces. At later indexes it matches type names and generic counts and moves into
        /// each matched type's members until advance returns null.
        /// </summary>
        private static EnvDTE.CodeType tryFindTypeInCodeElements(CodeElements codeElements, ClassNameToShow className) {
            if (className == null || codeElements == null)
            {
                return null;
            }

            foreach (EnvDTE.CodeElement codeElement in codeElements)
            {
                if (codeElement == null) {
                    continue;
                }
                if (className.myCurrentIndex == 0)
                {
                    EnvDTE.CodeNamespace ns = codeElement as CodeNamespace;
                    if (ns == null)
                    {
                        continue;
                    }
                    // An exact namespace match moves the cursor to the first type part; if nothing
                    // is found inside, the remaining elements are tried.
                    if (className.CurrentPart == ns.FullName)
                    {
                        EnvDTE.CodeType subType = tryFindTypeInCodeElements(ns.Members, className.advance());
                        if (subType == null)
                        {
                            continue;
                        }
                        return subType;
                    }
                    else if ((className.CurrentPart + ".").StartsWith(ns.FullName + "."))
                    {
                        // A namespace that is a leading segment of the wanted one is entered with
                        // the same cursor; the trailing dots keep "Ns" from matching "NsX.Sub".
                        EnvDTE.CodeType subType = tryFindTypeInCodeElements(ns.Members, className);
                        if (subType == null)
                        {
                            continue;
                        }
                        return subType;
                    }
                } else
                {
                    CodeType codeType = codeElement as CodeType;
                    if (codeType == null || codeElement.InfoLocation != vsCMInfoLocation.vsCMInfoLocationProject)
                    {
                        continue;
                    }
                    if (className.CurrentPart != codeType.Name)
                    {
                        continue;
                    }
                    
                    // The generic count comes from the full name minus the parent's full name.
                    // E.g. parent "Ns.Outer" and "Ns.Outer.Inner<T, U>" give ".Inner<T, U>" and a
                    // count of 2; a name without "<" counts 0.
                    CodeElement parent = codeType.Parent as CodeElement;
                    String prefix = parent == null ? "" : parent.FullName;
                    String suffix = cutPrefix(codeType.FullName, prefix);
                    int gCount = suffix.Contains("<") ? suffix.Split(',').Length : 0;
                    if (gCount == className.CurrentGenericCount)
                    {
                        ClassNameToShow nextClassName = className.advance();
                        return nextClassName == null ? codeType : tryFindTypeInCodeElements(codeType.Members, nextClassName);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns str unchanged when it does not start with prefix.
        /// </summary>
        private static String cutPrefix(String str, String prefix) {
            return str.StartsWith(prefix) ? str.Substring(prefix.Length) : str;
        }

        /// <summary>
        /// Fallback through NavigationHelper. When a field is named, its member source is tried
        /// before the class source. On success the main window gets focus; any exception gives
        /// false.
        /// </summary>
        private bool navigateToClassInObjectBrowser(String fullQualifiedClassName, String fieldName) {
            try {
                NavigationHelper helper = new NavigationHelper(myPlugin.getApplicationObject());
                NavigationInfo info = helper.getNavigationInfo(fullQualifiedClassName, fieldName);
                if (info == null)
                {
                    return false;
                }
                if (fieldName == null) 
                {
                    if (!info.navigateToClassSource()) {
                        return false;
                    }
                } 
                else 
                {
                    if (!info.navigateToMemberSource(info.getMemberIndex())) {
                        if (!info.navigateToClassSource()) {
                            return false;
                        }
                    }
                }
                myPlugin.getApplicationObject().MainWindow.SetFocus();
                return true;
            } catch (Exception e) {
                Logger.log(e);
                return false;
            }
        }

        private bool navigateToMethodInObjectBrowser(String fullQualifiedClassName, String methodName, String[] parameterTypes) {
            try {
                NavigationHelper helper = new NavigationHelper(myPlugin.getApplicationObject());
                NavigationInfo info = helper.getNavigationInfo(fullQualifiedClassName, methodName);
                if (info == null)
                {
                    return false;
                }
                // NavigationInfo chooses the member index from the parameter types; if that member
                // cannot be shown, the class source is tried instead.
                uint methodIndex = info.getMethodIndex(parameterTypes);
                if (!info.navigateToMemberSource(methodIndex)) {
                    if (!info.navigateToClassSource()) {
                        return false;
                    }
                }
                myPlugin.getApplicationObject().MainWindow.SetFocus();
                return true;
            } catch (Exception e) {
                Logger.log(e);
                return false;
            }
        }

        /// <summary>
        /// Opens the element's file in code view, scrolls its start point to the top and places the
        /// caret there. Any failure outside the outlining commands returns false, so callers can
        /// fall back to another target.
        /// </summary>
        public bool tryToShow(EnvDTE.CodeElement codeType) {
            EnvDTE.DTE dte = myPlugin.getApplicationObject();
            try {
                codeType.ProjectItem.Open(EnvDTE.Constants.vsViewKindCode).Activate();
                try {
                    // Outlining is stopped before the caret is moved and restarted afterwards; a
                    // failure of either command is only logged.
                    dte.ExecuteCommand("Edit.StopOutlining", "");
                } catch (Exception e) {
                    Logger.log(e);
                }
                TextPoint start = codeType.StartPoint;
                start.TryToShow(vsPaneShowHow.vsPaneShowTop, 0);
                TextSelection selection = (TextSelection) dte.ActiveDocument.Selection;
                selection.MoveToPoint(start, false);
                dte.MainWindow.SetFocus();
                dte.MainWindow.Activate();
                try {
                    dte.ExecuteCommand("Edit.StartAutomaticOutlining", "");
                } catch (Exception e) {
                    Logger.log(e);
                }

                return true;
            } catch (Exception e) {
                Logger.log(e);
                return false;
            }
        }

        /// <summary>
        /// Starts profiler.exe with the "-reuse" argument. Any failure, including a missing
        /// registry entry, is logged, and the user sees only a generic message box.
        /// </summary>
        public static void launchProfilerUI() {
            String message = null;
            try {
                Logger.log("launching profiler client");
                if (ourProfilerExePath == null) {
                    ourProfilerExePath = findProfilerExePath("{CD3CF3D1-B356-46B1-AD9E-827C0000B47C}");  
                }

                if (ourProfilerExePath != null)
                {
                    Logger.log("exePath: " + ourProfilerExePath);
                    try
                    {
                        System.Diagnostics.Process.Start(ourProfilerExePath, "-reuse");
                    }
                    catch (Exception e)
                    {
                        message = e.Message;
                    }
                } else {
                    message = "Profiler not found";                
                }
            } catch (Exception e) {
                message = e.Message;
            }
            if (message != null) {
                Logger.log(message);
                MessageBox.Show("Cannot launch the profiler client. See log for detail.", 
                    "Error - TordaZa Profiler 2016.02-b45 for .NET");
            }
        }

        /// <summary>
        /// Reads HKEY_CLASSES_ROOT\CLSID\{guid}. Its default value must contain the expected
        /// product name (case-insensitive), and the default value of its InprocServer32 subkey
        /// gives the server DLL path. Each missing key or file is logged and returns null.
        /// </summary>
        private static String findProfilerExePath(String guid)
        {
            using RegistryKey clsidKey = Registry.ClassesRoot.OpenSubKey("CLSID");
            if (clsidKey == null) {
                Logger.log("CLSID is null");
                return null;
            }
            using RegistryKey profilerKey = clsidKey.OpenSubKey(guid);
            if (profilerKey == null) {
                Logger.log("No key with guid: " + guid);
                return null;
            }
            // A missing default value converts to an empty string and fails the name check.
            String guidValue = Convert.ToString(profilerKey.GetValue(null));
            if (!guidValue.ToLower().Contains("tordaza")) {
                Logger.log("CLSID does not belong to profiler: " + guidValue);
                return null;
            }
            using RegistryKey inprocServerKey = profilerKey.OpenSubKey("InprocServer32");
            if (inprocServerKey == null) {
                Logger.log("InprocServer32 is null");
                return null;
            }
            String serverPath = Convert.ToString(inprocServerKey.GetValue(null));
            // profiler.exe is looked for one directory above the DLL, e.g. "D:\p\bin\core.dll"
            // gives "D:\p\profiler.exe".
            String exePath = Path.GetFullPath(Path.GetDirectoryName(serverPath) + "\\..\\profiler.exe");
            if (!File.Exists(exePath)) {
                Logger.log("profiler.exe not found: " + exePath);
                return null;
            }

            return exePath;
        }

        /// <summary>
        /// Built on first use by convertOperatorMethodName and then reused.
        /// </summary>
        private static Dictionary<String, String> ourOperatorNames;

        /// <summary>
        /// Turns a metadata operator name into the display form used by operator members, e.g.
        /// "op_Equality" becomes "operator ==". Names without "op_", or with no known suffix, come
        /// back unchanged and are logged.
        /// </summary>
        private static String convertOperatorMethodName(String methodName)
        {
            if (!methodName.Contains("op_"))
            {
                Logger.log("Failed to convert operator (1): " + methodName);
                return methodName;
            }

            if (ourOperatorNames == null)
            {
                Dictionary<String, String> names = new Dictionary<String, String>();
                names["op_Implicit"] = "implicit operator ";
                names["op_Explicit"] = "explicit operator ";
                names["op_Addition"] = "operator +";
                names["op_Subtraction"] = "operator -";
                names["op_Multiply"] = "operator *";
                names["op_Division"] = "operator /";
                names["op_Modulus"] = "operator %";
                names["op_ExclusiveOr"] = "operator ^";
                names["op_BitwiseAnd"] = "operator &";
                names["op_BitwiseOr"] = "operator |";
                names["op_LogicalAnd"] = "operator &&";
                names["op_LogicalOr"] = "operator ||";
                names["op_Assign"] = "operator =";
                
                names["op_LeftShift"] = "operator <<";
                names["op_RightShift"] = "operator >>";
                names["op_Equality"] = "operator ==";
                names["op_GreaterThan"] = "operator >";
                names["op_LessThan"] = "operator <";
                names["op_Inequality"] = "operator !=";
                names["op_GreaterThanOrEqual"] = "operator >=";
                names["op_LessThanOrEqual"] = "operator <=";
                names["op_MultiplicationAssignment"] = "operator *=";
                names["op_SubtractionAssignment"] = "operator -=";
                names["op_ExclusiveOrAssignment"] = "operator ^=";
                names["op_LeftShiftAssignment"] = "operator <<=";
                names["op_ModulusAssignment"] = "operator %=";
                names["op_AdditionAssignment"] = "operator +=";
                names["op_BitwiseAndAssignment"] = "operator &=";
                names["op_BitwiseOrAssignment"] = "operator |=";
                names["op_Comma"] = "operator ,";
                names["op_DivisionAssignment"] = "operator /=";
                names["op_Decrement"] = "operator --";
                names["op_Increment"] = "operator ++";
                names["op_UnaryNegation"] = "operator -";
                names["op_UnaryPlus"] = "operator +";
                names["op_OnesComplement"] = "operator ~";
                ourOperatorNames = names;
            }

            // The first key that the name ends with is replaced in place, so any text before it
            // stays in the result.
            foreach(KeyValuePair<String,String> pair in ourOperatorNames)
            {
                if (methodName.EndsWith(pair.Key))
                {
                    return methodName.Replace(pair.Key, pair.Value);
                }
            }
            Logger.log("Failed to convert operator (2): " + methodName);
            return methodName;
        }     

    }
}
