// Stand-in for VistaDB's CLR hosting: assemblies stored in the database, CLR procedures and triggers registered on them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using VistaDB.DDA;
using VistaDB.Diagnostic;

namespace VistaDB.Engine
{
    internal class ClrProcedure : IVistaDBClrTriggerInformation
    {
        public string Name { get; internal set; }
        public string AssemblyName { get; internal set; }
        public string FullHostedName { get; internal set; }
        public string Signature { get; internal set; }
        public string Description { get; internal set; }
        public string TableName { get; internal set; }
        public TriggerAction TriggerAction { get; internal set; }
    }

    internal sealed class AssemblyInformation : IVistaDBAssemblyInformation
    {
        public string Name { get; internal set; }
        public string FullName { get; internal set; }
        public string ImageRuntimeVersion { get; internal set; }
        public string Description { get; internal set; }
        public IVistaDBClrProcedureCollection Procedures { get; internal set; }
    }

    internal sealed partial class Database
    {
        public void AddAssembly(string assemblyName, string fileName, string description)
        {
            Writable();
            if (MetaRow("", "asm", assemblyName) != null)
                throw new VistaDBException(131, "Assembly already exists: " + assemblyName);
            if (!File.Exists(fileName))
                throw new VistaDBException(130, "Assembly file not found: " + fileName);
            byte[] image = File.ReadAllBytes(fileName);
            Assembly assembly;
            Type[] types;
            try
            {
                assembly = Assembly.Load(image);
            }
            catch (BadImageFormatException e)
            {
                throw new VistaDBException(140, "Not a .NET assembly: " + fileName, e);
            }
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = Array.FindAll(e.Types, t => t != null);
            }
            Atomic(() =>
            {
                MetaPut("", "asm", assemblyName, assembly.FullName, assembly.ImageRuntimeVersion, description, image);
                foreach (Type type in types)
                    if (type.IsPublic)
                        foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                            if (!method.IsSpecialName)
                                MetaAdd("asm:" + assemblyName, "proc", type.FullName + "." + method.Name, method.ToString(), method.Name);
            });
        }

        public void DropAssembly(string assemblyName, bool force)
        {
            if (MetaRow("", "asm", assemblyName) == null)
                throw new VistaDBException(130, "Assembly not found: " + assemblyName);
            if (!force && Query("SELECT name FROM __vdb_meta WHERE kind IN ('clrproc', 'clrtrigger') AND b = @p0 COLLATE NOCASE", assemblyName).Count > 0)
                throw new VistaDBException(140, "Assembly " + assemblyName + " has registered CLR procedures or triggers");
            Atomic(() => Exec("DELETE FROM __vdb_meta WHERE (owner = '' AND kind = 'asm' AND name = @p0) OR owner = @p1 OR (kind IN ('clrproc', 'clrtrigger') AND b = @p0 COLLATE NOCASE)",
                assemblyName, "asm:" + assemblyName));
        }

        public IVistaDBAssemblyCollection GetAssemblies()
        {
            AssemblyCollection all = new AssemblyCollection();
            foreach (object[] m in Meta("", "asm"))
                all.Set(new AssemblyInformation
                {
                    Name = (string)m[0], FullName = Str(m[1]), ImageRuntimeVersion = Str(m[2]), Description = Str(m[3]), Procedures = AssemblyProcedures((string)m[0])
                });
            return all;
        }

        private ClrProcedureCollection AssemblyProcedures(string assemblyName)
        {
            ClrProcedureCollection procedures = new ClrProcedureCollection();
            foreach (object[] m in Meta("asm:" + assemblyName, "proc"))
                procedures.Items.Add(new ClrProcedure { Name = Str(m[2]), AssemblyName = assemblyName, FullHostedName = (string)m[0], Signature = Str(m[1]) });
            return procedures;
        }

        // The signature of a public static method of a stored assembly, or an error when there is none.
        private string Signature(string assemblyName, string clrHostedMethod)
        {
            if (MetaRow("", "asm", assemblyName) == null)
                throw new VistaDBException(130, "Assembly not found: " + assemblyName);
            IVistaDBClrProcedureInformation method = AssemblyProcedures(assemblyName).Items.Find(p => string.Equals(p.FullHostedName, clrHostedMethod, StringComparison.OrdinalIgnoreCase));
            if (method == null)
                throw new VistaDBException(130, "Method " + clrHostedMethod + " not found in assembly " + assemblyName);
            return method.Signature;
        }

        private void Register(string kind, string name, params object[] values)
        {
            Writable();
            if (MetaRow("", kind, name) != null)
                throw new VistaDBException(131, "Already registered: " + name);
            MetaPut("", kind, name, values);
        }

        private void Unregister(string kind, string name)
        {
            Writable();
            if (MetaRow("", kind, name) == null)
                throw new VistaDBException(130, "Not registered: " + name);
            Exec("DELETE FROM __vdb_meta WHERE owner = '' AND kind = @p0 AND name = @p1", kind, name);
        }

        public void RegisterClrProcedure(string procedureName, string clrHostedMethod, string assemblyName, string description)
        {
            Register("clrproc", procedureName, clrHostedMethod, assemblyName, description, Signature(assemblyName, clrHostedMethod));
        }

        public void UnregisterClrProcedure(string procedureName) => Unregister("clrproc", procedureName);

        public IVistaDBClrProcedureCollection GetClrProcedures()
        {
            ClrProcedureCollection all = new ClrProcedureCollection();
            foreach (object[] m in Meta("", "clrproc"))
                all.Items.Add(new ClrProcedure { Name = (string)m[0], FullHostedName = Str(m[1]), AssemblyName = Str(m[2]), Description = Str(m[3]), Signature = Str(m[4]) });
            return all;
        }

        public void RegisterClrTrigger(string triggerName, string clrHostedMethod, string assemblyName, string tableName, TriggerAction action, string description)
        {
            Register("clrtrigger", triggerName, clrHostedMethod, assemblyName, TableName(tableName, true), (int)action, description, Signature(assemblyName, clrHostedMethod));
        }

        public void UnregisterClrTrigger(string triggerName) => Unregister("clrtrigger", triggerName);

        public IVistaDBClrTriggerCollection GetClrTriggers()
        {
            ClrTriggerCollection all = new ClrTriggerCollection();
            foreach (object[] m in Meta("", "clrtrigger"))
                all.Items.Add(new ClrProcedure
                {
                    Name = (string)m[0], FullHostedName = Str(m[1]), AssemblyName = Str(m[2]), TableName = Str(m[3]),
                    TriggerAction = (TriggerAction)Int(m[4]), Description = Str(m[5]), Signature = Str(m[6])
                });
            return all;
        }
    }
}
