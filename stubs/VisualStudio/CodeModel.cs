// Stand-in for Visual Studio's C# code model, which this machine lacks: a project's namespaces,
// types and members are read off its built assembly by reflection and named as that code model
// names them ("Ns.Outer.Inner", "Name<T>", a constructor named after its class, "operator +").
// An element's file is its outermost type's name with ".cs".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using EnvDTE;

namespace VisualStudio
{
    public class CodeModelStandIn : Automation
    {
        private const BindingFlags DECLARED = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic |
                                              BindingFlags.Instance | BindingFlags.Static;

        private static readonly Dictionary<string, string> ourOperators =
            ("Addition + Subtraction - Multiply * Division / Modulus % BitwiseAnd & BitwiseOr | ExclusiveOr ^ " +
             "LeftShift << RightShift >> Equality == Inequality != LessThan < GreaterThan > LessThanOrEqual <= " +
             "GreaterThanOrEqual >= LogicalNot ! OnesComplement ~ Increment ++ Decrement -- UnaryNegation - " +
             "UnaryPlus + True true False false Implicit implicit Explicit explicit").Split(' ')
            .Select((word, i) => new { word, i }).GroupBy(w => w.i / 2)
            .ToDictionary(g => "op_" + g.First().word, g => g.Last().word);

        private readonly Dictionary<string, CodeItem> myTypes = new Dictionary<string, CodeItem>();

        public CodeModelStandIn(Ide ide, Assembly assembly, Items projectItems) : base(typeof(CodeModel))
        {
            CodeElements = new Items(typeof(CodeElements));
            Dictionary<string, CodeItem> namespaces = new Dictionary<string, CodeItem>();
            foreach (Type type in assembly.GetTypes().Where(t => !t.IsNested && !isGenerated(t)))
            {
                CodeItem parent = null;
                Items members = CodeElements;
                if (!String.IsNullOrEmpty(type.Namespace))
                {
                    string fullName = null;
                    foreach (string name in type.Namespace.Split('.'))
                    {
                        fullName = fullName == null ? name : fullName + "." + name;
                        CodeItem ns;
                        if (!namespaces.TryGetValue(fullName, out ns))
                        {
                            ns = new CodeItem(vsCMElement.vsCMElementNamespace, name, fullName, parent, null, typeof(CodeNamespace));
                            namespaces[fullName] = ns;
                            members.Add(ns);
                        }
                        parent = ns;
                        members = ns.Members;
                    }
                }
                ProjectItemStandIn file = new ProjectItemStandIn(ide, type.Name.Split('`')[0] + ".cs");
                projectItems.Add(file);
                members.Add(addType(type, parent, file));
            }
        }

        public Items CodeElements { get; private set; }

        public CodeItem CodeTypeFromFullName(string name)
        {
            CodeItem type;
            return myTypes.TryGetValue(name, out type) ? type : null;
        }

        private static bool isGenerated(MemberInfo member)
        {
            return member.Name.Contains("<") || member.IsDefined(typeof(CompilerGeneratedAttribute), false);
        }

        private static string simpleName(string name)
        {
            return name.Split('`')[0];
        }

        private static string typeParameters(Type[] arguments)
        {
            return arguments.Length == 0 ? "" : "<" + String.Join(", ", arguments.Select(a => a.Name)) + ">";
        }

        private CodeItem addType(Type type, CodeItem parent, ProjectItemStandIn file)
        {
            // A nested type's generic arguments start with its outer types' ones.
            string[] name = type.Name.Split('`');
            Type[] own = type.GetGenericArguments();
            own = own.Skip(own.Length - (name.Length > 1 ? Int32.Parse(name[1]) : 0)).ToArray();
            string fullName = (parent == null ? "" : parent.FullName + ".") + name[0] + typeParameters(own);
            vsCMElement kind = type.IsInterface ? vsCMElement.vsCMElementInterface
                : type.IsEnum ? vsCMElement.vsCMElementEnum
                : type.IsValueType ? vsCMElement.vsCMElementStruct
                : typeof(Delegate).IsAssignableFrom(type) ? vsCMElement.vsCMElementDelegate
                : vsCMElement.vsCMElementClass;
            CodeItem item = new CodeItem(kind, name[0], fullName, parent, file, typeof(CodeType));
            myTypes[fullName] = item;

            foreach (Type nested in type.GetNestedTypes(DECLARED).Where(t => !isGenerated(t)))
            {
                item.Members.Add(addType(nested, item, file));
            }
            foreach (FieldInfo field in type.GetFields(DECLARED).Where(f => !isGenerated(f) && !f.IsSpecialName))
            {
                item.Members.Add(new CodeItem(vsCMElement.vsCMElementVariable, field.Name, fullName + "." + field.Name, item, file, typeof(CodeVariable)));
            }
            foreach (PropertyInfo property in type.GetProperties(DECLARED))
            {
                item.Members.Add(new CodeItem(vsCMElement.vsCMElementProperty, property.Name, fullName + "." + property.Name, item, file, typeof(CodeProperty)));
            }
            // Constructors here come from the compiled type, so a class with none written, such as
            // Box<T>, still lists the compiler's default one; Visual Studio's code model, read
            // from source, lists only the constructors written in the code.
            foreach (ConstructorInfo constructor in type.GetConstructors(DECLARED))
            {
                addFunction(item, file, constructor, name[0], name[0], vsCMFunction.vsCMFunctionConstructor);
            }
            foreach (MethodInfo method in type.GetMethods(DECLARED).Where(m => !isGenerated(m)))
            {
                string op;
                if (ourOperators.TryGetValue(method.Name, out op))
                {
                    op = method.Name == "op_Implicit" || method.Name == "op_Explicit"
                        ? op + " operator " + method.ReturnType.Name
                        : "operator " + op;
                    addFunction(item, file, method, op, op, vsCMFunction.vsCMFunctionOperator);
                }
                else if (!method.IsSpecialName)
                {
                    addFunction(item, file, method, method.Name, method.Name + typeParameters(method.GetGenericArguments()),
                                vsCMFunction.vsCMFunctionFunction);
                }
            }
            return item;
        }

        private static void addFunction(CodeItem type, ProjectItemStandIn file, MethodBase method, string name, string memberName,
                                         vsCMFunction kind)
        {
            CodeItem function = new CodeItem(vsCMElement.vsCMElementFunction, name, type.FullName + "." + memberName, type, file, typeof(CodeFunction));
            function.FunctionKind = kind | (method.IsStatic && kind != vsCMFunction.vsCMFunctionOperator ? vsCMFunction.vsCMFunctionShared : 0);
            foreach (ParameterInfo parameter in method.GetParameters())
            {
                CodeItem item = new CodeItem(vsCMElement.vsCMElementParameter, parameter.Name, parameter.Name, function, file, typeof(CodeParameter));
                Type parameterType = parameter.ParameterType.IsByRef ? parameter.ParameterType.GetElementType() : parameter.ParameterType;
                item.Type = new TypeRefStandIn((parameterType.FullName ?? parameterType.Name).Replace('+', '.'));
                function.Parameters.Add(item);
            }
            type.Members.Add(function);
        }
    }

    /// <summary>
    /// A code element: a namespace, type, function, variable, property or parameter.
    /// </summary>
    public class CodeItem : Automation
    {
        public CodeItem(vsCMElement kind, string name, string fullName, CodeItem parent, ProjectItemStandIn file, Type codeInterface)
            : base(codeInterface, typeof(CodeElement))
        {
            Kind = kind;
            Name = name;
            FullName = fullName;
            Parent = parent;
            ProjectItem = file;
            Members = new Items(typeof(CodeElements));
            Parameters = new Items(typeof(CodeElements));
        }

        public vsCMElement Kind { get; private set; }
        public string Name { get; private set; }
        public string FullName { get; private set; }
        public CodeItem Parent { get; private set; }
        public ProjectItemStandIn ProjectItem { get; private set; }
        public Items Members { get; private set; }
        public Items Parameters { get; private set; }
        public vsCMFunction FunctionKind { get; set; }
        public TypeRefStandIn Type { get; set; }

        public vsCMInfoLocation InfoLocation
        {
            // Every element here reports the project as its location, whereas Visual Studio
            // reports vsCMInfoLocationExternal for elements that come from referenced assemblies.
            get { return vsCMInfoLocation.vsCMInfoLocationProject; }
        }

        public TextPointStandIn StartPoint
        {
            get { return new TextPointStandIn(this); }
        }

        /// <summary>
        /// A function's parameter types, which tell its overloads apart where a line number would.
        /// </summary>
        public string signature()
        {
            return Kind != vsCMElement.vsCMElementFunction ? ""
                : "(" + String.Join(", ", Parameters.Cast<object>().Select(p => ((CodeItem) unwrap(p)).Type.AsFullName)) + ")";
        }
    }

    public class TypeRefStandIn : Automation
    {
        public TypeRefStandIn(string fullName) : base(typeof(CodeTypeRef))
        {
            AsFullName = fullName;
        }

        public string AsFullName { get; private set; }
    }
}
