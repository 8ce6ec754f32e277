/*
 * Compiles C# or VB source text into an in-memory library with CodeDom and then runs it. It can
 * call a static entry method, call a method on a new instance of a named type, or construct and
 * return an instance. Each public Run or GetInstance call clears the shared error buffer, passes
 * the source through PrepareRealSourceCode, compiles it with CreateAssembly, and hands the
 * assembly to one of three reflection helpers. It then writes any collected messages to the trace
 * log. Failures inside the helpers are caught and appended to errMsg instead of being thrown, so
 * callers see them only in the trace output or as a null from GetInstance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.CodeDom.Compiler;

namespace DomainModel.Core.Common.Utility
{
    /// <summary>
    /// Compiles C# or VB source code at runtime and runs it.
    /// </summary>
    public class CompileEngine
    {
        /// <summary>
        /// Selects the compiler provider and the VB-only preparation steps; every constructor sets
        /// it to CSharp.
        /// </summary>
        internal LanguageType Language;
        internal string SourceCode = string.Empty;
        /// <summary>
        /// Name of the method that Run and RunInstance invoke; the VB Main-injection step in
        /// PrepareRealSourceCode runs only while this equals "Main".
        /// </summary>
        internal string EntryPoint = "Main";
        /// <summary>
        /// Extra assembly paths added to the compiler references; the list constructor replaces
        /// this field with the caller's own list instance, so later changes to that list are seen
        /// here.
        /// </summary>
        internal List<string> AdditionalReferences = new List<string>();
        internal bool WaitForUserAction = true;

        /// <summary>
        /// Collects messages from LogErrMsgs for the current operation; ClearErrMsgs empties it at
        /// the start of each public call and DisplayErrorMsg flushes it at the end, so overlapping
        /// calls on one instance share this buffer.
        /// </summary>
        internal StringBuilder errMsg = new StringBuilder();

        /// <summary>
        /// Create an instance with vbscript/csscript code to execute.
        /// </summary>
        /// <param name="code"></param>
        public CompileEngine(string code)
        {
            SourceCode = code;
            Language = LanguageType.CSharp;
            EntryPoint = "Main";
        }

        /// <summary>
        /// Create an instance with vbscript/csscript code and entry point to execute.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="entryPoint"></param>
        public CompileEngine(string code, string entryPoint)
            : this(code)
        {
            // Overrides the "Main" set by the chained constructor, so Run and RunInstance look up
            // this name instead.
            EntryPoint = entryPoint;
        }

        /// <summary>
        /// Create an instance with vbscript/csscript code to execute.
        /// References should be the full path to DLL.
        /// For adding objects to the VBscript environment, select the assembly of the object itself, like "System.Data.dll".
        /// For adding referencing a Windows assembly, pass in the fullpath, like "C:\\MyLib\\A.dll".
        /// </summary>
        /// <param name="code"></param>
        /// <param name="references"></param>
        public CompileEngine(string code, List<string> references)
            : this(code)
        {
            AdditionalReferences = references;
        }

        /// <summary>
        /// Runs code.  Entry point is assumed to be "Main" if not set.
        /// </summary>
        public void Run()
        {
            // Passes a null argument array; CallEntry ignores it when the found method takes no
            // parameters.
            Run(null);
        }

        /// <summary>
        /// Runs code.  Entry point is assumed to be "Main" if not set.
        /// </summary>
        /// <param name="parameters">Parameters that the method expects</param>
        public void Run(params object[] parameters)
        {
            // Clearing first keeps messages from an earlier call out of this call's trace output.
            ClearErrMsgs();
            //Prepare source code
            string realSourceCode = PrepareRealSourceCode();

            //Compile the source code
            Assembly assembly = CreateAssembly(realSourceCode);
            // CreateAssembly returns null on empty source or compile errors; CallEntry then fails
            // on the null assembly inside its try, so the failure is logged, not thrown.
            CallEntry(assembly, EntryPoint, parameters);

            //Display message, if any
            DisplayErrorMsg();
        }

        /// <summary>
        /// Runs code.  Entry point is assumed to be "Main" if not set.
        /// </summary>
        /// <param name="parameters">Parameters that the method expects</param>
        public void RunInstance(string typeName, params object[] parameters)
        {
            ClearErrMsgs();
            //Prepare source code
            string realSourceCode = PrepareRealSourceCode();

            //Compile the source code
            Assembly assembly = CreateAssembly(realSourceCode);
            // Unlike Run, the method here is matched by the exact runtime types of the passed
            // arguments, so a call with no arguments matches only a parameterless overload.
            CallMethodOnNewInstance(assembly, typeName, EntryPoint, parameters);

            //Display message, if any
            DisplayErrorMsg();
        }

        /// <summary>
        /// Get an Instance if the type has no default constructor
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public object GetInstance(params object[] parameters)
        {
            // With a null type name, GetNewInstance constructs whichever type the compiled module
            // lists first.
            return GetInstance(null, parameters);
        }

        /// <summary>
        /// Get an Instance if the type has no default constructor
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public object GetInstance(string typeName, params object[] parameters)
        {
            ClearErrMsgs();
            //Prepare source code
            string realSourceCode = PrepareRealSourceCode();

            //Compile the source code
            Assembly assembly = CreateAssembly(realSourceCode);
            // Null when compilation fails, no type matches typeName, or construction throws; the
            // reason appears only in the trace output.
            object obj = GetNewInstance(assembly, typeName, parameters);

            //Display message, if any
            DisplayErrorMsg();
            return obj;
        }

        #region Core Methods (Invisible to User)

        /// <summary>
        /// Adds default imports for VB code and, if missing, a Main method that shows the class as a form
        /// </summary>
        /// <returns></returns>
        private string PrepareRealSourceCode()
        {
            /*Includes*/
            string vbIncludes = "";
            // For VB, each standard Imports line is prepended unless that text already occurs
            // anywhere in the source. Example: a source containing only "Imports System.Data"
            // already contains the substring "Imports System", so that line is not added.
            if (Language == LanguageType.VB)
            {
                string[] includes = new string[] {
                    "Imports Microsoft.VisualBasic",
                    "Imports System",
                    "Imports System.Windows.Forms",
                    "Imports System.Drawing",
                    "Imports System.Data",
                    "Imports System.Threading",
                    "Imports System.Xml",
                    "Imports System.Collections",
                    "Imports System.Diagnostics"};

                foreach (string libName in includes)
                {
                    if (SourceCode.IndexOf(libName) < 0)
                    {
                        vbIncludes += libName + "\r\n";
                    }
                }
            }

            /*Combine*/
            string realSourceCode = vbIncludes
                + SourceCode;

            /*start with normal VB/CS Main, if doesn't call it*/
            if (Language == LanguageType.VB && EntryPoint == "Main")
            {
                // Only when no "Sub Main(" exists is a shared Main spliced in before the last "End
                // Class"; it constructs the first class found and calls ShowDialog on it if it is
                // a Form.
                if (realSourceCode.IndexOf("Sub Main(") < 0)
                {
                    try
                    {
                        // The class name is the text between the first "Class " and the next CRLF;
                        // for example, "Public Class Calc\r\n" yields "Calc". If no CRLF follows,
                        // end is -1 and Substring throws, which the empty catch swallows, leaving
                        // the source unchanged.
                        int start = realSourceCode.IndexOf("Class ") + "Class ".Length;
                        int end = realSourceCode.IndexOf("\r\n", start);
                        string className = realSourceCode.Substring(start, end - start);

                        //Assuming end class is the last one
                        int finalClsEnd = realSourceCode.LastIndexOf("End Class");
                        // Skips the splice when "End Class" is absent (-1) or starts at index 0.
                        if (finalClsEnd > 0)
                        {
                            realSourceCode = realSourceCode.Substring(0, finalClsEnd)
                                + "\r\n\t\t\t\t\t\t\t\t\t\tPrivate Shared Sub Main()\r\n\t\t\t\t\t\t\t\t\t\t\tDim frm As New " + className
                                + "()\r\n\t\t\t\t\t\t\t\t\t\t\t        If TypeOf frm Is Form Then frm.ShowDialog()\r\n\t\t\t\t\t\t\t\t\t\tEnd Sub\r\n\t\t\t\t\t\t\t\t\t"
                                + realSourceCode.Substring(finalClsEnd);
                        }
                    }
                    catch { }
                }
            }

            return realSourceCode;
        }

        /// <summary>
        /// Creates an assembly given the source code
        /// </summary>
        /// <param name="strRealSourceCode"></param>
        /// <returns></returns>
        private Assembly CreateAssembly(string strRealSourceCode)
        {
            // Empty prepared source is rejected before any provider is created; the message is
            // logged and null returned.
            if (strRealSourceCode.Length == 0)
            {
                LogErrMsgs("Error:  There was no CS script code to compile");
                return null;
            }
            CodeDomProvider provider = null;
            if (Language == LanguageType.CSharp)
            {
                provider = new Microsoft.CSharp.CSharpCodeProvider();
            }
            else if (Language == LanguageType.VB)
            {
                provider = new Microsoft.VisualBasic.VBCodeProvider();
            }

            System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters();

            // Generate a class library instead of 
            // an executable.
            cp.CompilerOptions = "/target:library";

            // Compile in memory without debug information.
            cp.GenerateExecutable = false;
            // Compiling in memory means the result is read from CompiledAssembly as a loaded
            // Assembly, with no output path involved.
            cp.GenerateInMemory = true;
            cp.IncludeDebugInformation = false;

            // Add assembly references.
            cp.ReferencedAssemblies.Add("mscorlib.dll");
            cp.ReferencedAssemblies.Add("System.dll");
            cp.ReferencedAssemblies.Add("System.Data.dll");
            cp.ReferencedAssemblies.Add("System.Drawing.dll");
            cp.ReferencedAssemblies.Add("System.Xml.dll");
            cp.ReferencedAssemblies.Add("System.Windows.Forms.dll");
            // References the assembly that contains CompileEngine, so compiled code can use this
            // library's types.
            cp.ReferencedAssemblies.Add(Assembly.GetExecutingAssembly().Location);

            if (Language == LanguageType.VB)
            {
                cp.ReferencedAssemblies.Add("Microsoft.VisualBasic.dll");
            }
            // Each extra reference is added as given; an exception while adding one is ignored so
            // the remaining references are still added.
            foreach (string reference in AdditionalReferences)
            {
                try
                {
                    cp.ReferencedAssemblies.Add(reference);
                }
                catch { }
            }

            CompilerResults cr = provider.CompileAssemblyFromSource(cp, strRealSourceCode);
            // Errors also holds warnings, so any entry counts as failure. These messages go
            // straight to the trace log, not into errMsg, so DisplayErrorMsg does not repeat them.
            if (cr.Errors.Count > 0)
            {

                // Log compilation errors.
                foreach (CompilerError ce in cr.Errors)
                {
                    EventLogHelper.TraceMessage(TraceLevel.Error, ce.ErrorText);
                }
                return null;
            }

            return cr.CompiledAssembly;
        }

        /// <summary>
        /// Calls a specific method, does not need instance because this should be a static method
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="entryPoint"></param>
        private void CallEntry(Assembly assembly, string entryPoint, params object[] parameters)
        {
            try
            {
                // Only the first module's types are searched, in the order GetTypes returns them.
                Module[] ms = assembly.GetModules(false);
                Type[] ts = ms[0].GetTypes();

                //find the static method entryPoint
                MethodInfo mInfo;
                foreach (Type type in ts)
                {
                    // The first type declaring a static method of this name, public or not, wins;
                    // if that type has several overloads of the name, GetMethod throws
                    // AmbiguousMatchException and the catch logs it.
                    mInfo = type.GetMethod(entryPoint, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    if (mInfo != null)
                    {
                        // A parameterless method is invoked with no arguments whatever was passed;
                        // otherwise the caller's array is passed unchanged and must match the
                        // signature.
                        if (mInfo.GetParameters().Length > 0)
                        {
                            mInfo.Invoke(null, parameters);
                        }
                        else
                        {
                            mInfo.Invoke(null, null);
                        }
                        return;
                    }
                }

                // Reached only when no type in the module declares the method.
                LogErrMsgs("Engine could not find the public static " + entryPoint);
            }
            catch (Exception ex)
            {
                LogErrMsgs("Error:  An exception occurred", ex);
            }
        }

        /// <summary>
        /// Creates an instance of the named type and calls the given method on it
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="typeName"></param>
        /// <param name="method"></param>
        private void CallMethodOnNewInstance(Assembly assembly, string typeName, string method, params object[] parameters)
        {
            try
            {
                Module[] ms = assembly.GetModules(false);
                Type[] ts = ms[0].GetTypes();

                //find the type and the instance method
                object instance;
                MethodInfo mInfo;
                foreach (Type type in ts)
                {
                    // Compares the short Name case-insensitively, so namespaces are ignored and
                    // the first same-named type wins.
                    if (type.Name.ToUpper() == typeName.ToUpper())
                    {
                        // Uses the public parameterless constructor; a type without one makes this
                        // call throw, and the catch below logs it.
                        instance = assembly.CreateInstance(type.FullName);
                        // The overload is selected by the exact runtime types of the arguments
                        // from GetTypesForParameters.
                        mInfo = type.GetMethod(method, this.GetTypesForParameters(parameters));

                        if (mInfo != null)
                        {
                            if (mInfo.GetParameters().Length > 0)
                            {
                                mInfo.Invoke(instance, parameters);
                            }
                            else
                            {
                                mInfo.Invoke(instance, null);
                            }
                            return;
                        }
                    }
                }

                // Reached when no type matches or the matching type has no method with that
                // signature.
                LogErrMsgs("Engine could not find the public " + method);
            }
            catch (Exception ex)
            {
                LogErrMsgs("Error:  An exception occurred", ex);
            }
        }

        /// <summary>
        /// If there is no default constructor, the type name must be specfied by the user (i.e. the user should know)
        /// If there is no type name and multiple types exist within this assembly, this will return the first one
        /// 
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        private object GetNewInstance(Assembly assembly, string typeName, params object[] parameters)
        {
            try
            {
                Module[] ms = assembly.GetModules(false);
                Type[] ts = ms[0].GetTypes();

                // With a name, the constructor is chosen from the arguments; the reflection
                // details traced first do not affect the returned object.
                if (typeName != null)
                {
                    foreach (Type type in ts)
                    {
                        if (type.Name.ToUpper() == typeName.ToUpper())
                        {
                            foreach (var x in assembly.GetReferencedAssemblies())
                            {
                                EventLogHelper.TraceMessage(string.Format("AssName:{0}\r\n", x.Name));
                            }

                            foreach (var x in assembly.GetExportedTypes())
                            {
                                EventLogHelper.TraceMessage(string.Format("ExportedType:{0}-{1}\r\n", x.Name, x.FullName));
                            }

                            EventLogHelper.TraceMessage(string.Format("EntryPoint:{0}", assembly.EntryPoint));

                            // ignoreCase true keeps this lookup consistent with the
                            // case-insensitive Name comparison above, and the default binder picks
                            // a public constructor matching the arguments.
                            return assembly.CreateInstance(type.FullName, true, BindingFlags.Public | BindingFlags.Instance, null, parameters, null, null);
                        }//end if
                    }
                }
                else
                {
                    foreach (var x in assembly.GetReferencedAssemblies())
                    {
                        EventLogHelper.TraceMessage(string.Format("AssName:{0}\r\n", x.Name));
                    }

                    EventLogHelper.TraceMessage(string.Format("EntryPoint:{0}", assembly.EntryPoint));

                    // return first type
                    return assembly.CreateInstance(ts[0].FullName, false, BindingFlags.Public | BindingFlags.Instance, null, parameters, null, null);
                }

            }
            catch (Exception ex)
            {
                LogErrMsgs("Error:  An exception occurred", ex);
            }
            // Reached when no type matches typeName or an exception was logged.
            return null;
        }

        private Type[] GetTypesForParameters(object[] parameters)
        {
            Type[] ts = new Type[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                // Takes each argument's runtime type, so a null element or a null array throws
                // here; the caller's catch logs it.
                ts[i] = parameters[i].GetType();
            }
            return ts;
        }

        #endregion

        #region Error Logging
        internal void LogErrMsgs(string customMsg)
        {
            LogErrMsgs(customMsg, null);
        }
        internal void LogErrMsgs(string customMsg, Exception ex)
        {
            // Frames the message with CRLFs, then adds the message of every exception in the
            // InnerException chain on its own tab-indented line, outermost first.
            errMsg.Append("\r\n").Append(customMsg).Append("\r\n");
            while (ex != null)
            {
                errMsg.Append("\t").Append(ex.Message).Append("\r\n");
                ex = ex.InnerException;
            }

        }

        internal void ClearErrMsgs()
        {
            // Empties the buffer in place, keeping the same StringBuilder instance.
            errMsg.Remove(0, errMsg.Length);
        }

        internal void DisplayErrorMsg()
        {
            // Nothing is traced when no message was logged, so a successful call writes no error
            // entry.
            if (errMsg.Length > 0)
                EventLogHelper.TraceMessage(TraceLevel.Error, errMsg.ToString());
        }
        #endregion
    }
}
