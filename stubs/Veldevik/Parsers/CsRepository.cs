// Stand-in for the Veldevik C# code-completion engine behind CsRepository: it lists, by reflection, the
// members of the given object's type (or of the type named), in the scope asked for.
using System;
using System.CodeDom;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Microsoft.CSharp;

namespace Veldevik.Syntax.CodeCompletion
{
    public class CsRepository : NETRepository
    {
        private static readonly CSharpCodeProvider CSharp = new();

        public CsRepository(bool caseSensitive, ISyntaxTree syntaxTree)
            : base(caseSensitive, syntaxTree)
        {
        }

        public virtual void FillMembers(ISyntaxNode node, Point position, IListMembers members,
            object member, string name, CodeCompletionScope scope, ref int selIndex)
        {
            var type = member?.GetType() ?? AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(name, false, !CaseSensitive)).FirstOrDefault(t => t != null);
            selIndex = -1;
            if (type == null)
                return;
            var flags = BindingFlags.Public | BindingFlags.FlattenHierarchy;
            if ((scope & CodeCompletionScope.Instance) != 0)
                flags |= BindingFlags.Instance;
            if ((scope & CodeCompletionScope.Static) != 0)
                flags |= BindingFlags.Static;
            var autos = (scope & CodeCompletionScope.CSharpAutos) != 0;
            foreach (var group in type.GetMembers(flags).Where(IsListed).GroupBy(m => m.Name))
            {
                var info = group.First();
                var item = members.CreateListMember();
                item.Name = info.Name;
                item.MemberType = (int)KindOf(info);
                item.Overloads = group.Count() - 1;
                item.Qualifier = IsStatic(info) ? "static" : string.Empty;
                item.DataType = TypeName(info switch
                {
                    MethodInfo m => m.ReturnType,
                    PropertyInfo p => p.PropertyType,
                    FieldInfo f => f.FieldType,
                    EventInfo e => e.EventHandlerType,
                    _ => (Type)info
                }, autos);
                if (info is MethodBase method)
                {
                    item.Parameters = new NetParameterInfo();
                    foreach (var parameter in method.GetParameters())
                    {
                        var p = item.Parameters.CreateListMember();
                        p.Name = parameter.Name;
                        p.Qualifier = parameter.IsOut ? "out" : parameter.ParameterType.IsByRef ? "ref" : string.Empty;
                        p.DataType = TypeName(parameter.ParameterType.IsByRef ? parameter.ParameterType.GetElementType() : parameter.ParameterType, autos);
                        item.Parameters.Add(p);
                    }
                }
                members.Add(item);
            }
            members.Sort();
        }

        private static bool IsListed(MemberInfo info) =>
            info is MethodInfo m ? !m.IsSpecialName : info is PropertyInfo || info is FieldInfo || info is EventInfo || info is Type;

        private static bool IsStatic(MemberInfo info) => info switch
        {
            MethodInfo m => m.IsStatic,
            PropertyInfo p => (p.GetGetMethod() ?? p.GetSetMethod()).IsStatic,
            FieldInfo f => f.IsStatic,
            _ => false
        };

        private static MemberMethods KindOf(MemberInfo info) => info switch
        {
            MethodInfo => MemberMethods.Methods,
            PropertyInfo => MemberMethods.Properties,
            FieldInfo f => f.IsLiteral ? MemberMethods.Constants : MemberMethods.Fields,
            EventInfo => MemberMethods.Events,
            Type t when t.IsEnum => MemberMethods.Enums,
            Type t when t.IsInterface => MemberMethods.Interfaces,
            Type t when typeof(Delegate).IsAssignableFrom(t) => MemberMethods.Delegates,
            Type t when t.IsValueType => MemberMethods.Structures,
            _ => MemberMethods.Classes
        };

        // With C#'s autos a type goes by its C# keyword where it has one (int, string), else by its name.
        private static string TypeName(Type type, bool autos)
        {
            var keyword = autos ? CSharp.GetTypeOutput(new CodeTypeReference(type)) : null;
            return keyword != null && keyword.IndexOf('.') < 0 && !keyword.Contains("<") ? keyword : type.Name;
        }
    }
}
