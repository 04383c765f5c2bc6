/*
 * Creates instances of a subclass of T that is emitted at run time. On the first Create call it
 * checks T, then builds a type in a dynamic assembly. That type copies T's accessible constructors
 * and implements INotifyPropertyChanged, IPluginViewModel and IDisposable. It overrides T's
 * virtual properties so their setters raise change notifications and call OnXChanging/OnXChanged
 * hooks, and it adds an ICommand property for each eligible public method. Create then rewrites
 * the caller's constructor lambda to target the generated type and runs it. The generated type and
 * the builders are static fields of the closed generic, so each T gets one dynamic assembly and
 * one type.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PluginUtil.Mvvm
{
    /// <summary>
    /// T must be public, unsealed and decorated with PluginViewModelAttribute, and must not
    /// implement INotifyPropertyChanged or IPluginViewModel; the attribute is checked on every
    /// Create and the rest when the type is first built.
    /// </summary>
    public static class PluginModelFactory<T> where T : class, IDisposable
    {
        #region Properties
        public static Boolean AddDebugLogs { get; set; }
        /// <summary>
        /// Read when the dynamic assembly is first defined and again after the type is built, so it
        /// has effect only if set before the first Create; when true the assembly is created with
        /// RunAndSave access and saved as a .dll named after the assembly.
        /// </summary>
        public static Boolean WriteDll { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Accepts only a lambda whose body is a constructor call on T, optionally with member
        /// initializers, such as () =&gt; new Vm("a") { Count = 2 }; the same arguments and
        /// initializers are then applied through the generated constructor with the same parameter
        /// types.
        /// </summary>
        public static T Create(Expression<Func<T>> ctorExpression)
        {
            ValidateCtorExpression(ctorExpression);

            var baseType = typeof(T);

            // Only an attribute declared on T itself counts, because CustomAttributes does not
            // include attributes inherited from T's base classes.
            if (!baseType.CustomAttributes.Any(a => a.AttributeType.Equals(typeof(PluginViewModelAttribute))))
            {
                throw new ArgumentException("Type " + baseType.Name + " has not been decorated with PluginViewModelAttribute.");
            }

            // The type is emitted (and saved when WriteDll is set) on the first call only; later
            // calls reuse it.
            var generatedType = _generatedType ?? (_generatedType = CreateMvvmClassOverride(baseType));
            var expression = GetCtorExpression(ctorExpression, generatedType);
            // The rewritten expression is compiled again on every call, even after the generated
            // type exists.
            return Expression.Lambda<Func<T>>(expression).Compile().Invoke();
        }

        /// <summary>
        /// Adds a read-only ICommand property named after each method that IsValidCommand accepts,
        /// except setter hooks. Each getter builds a delegate bound to this instance and wraps it
        /// in a new DelegateCommand, so every read of the property returns a fresh command object.
        /// </summary>
        private static void AddCommands(TypeBuilder typeBuilder, Type baseType)
        {
            const String pattern = @"On(?<property>[A-Za-z0-9]+)Chang(ed|ing)";
            var methods = baseType.GetMethods().Where(m => PluginModelFactory<T>.IsValidCommand(m, baseType)).ToArray();

            foreach (var method in methods)
            {
                var hasParameters = method.GetParameters().Length > 0;
                var match = Regex.Match(method.Name, pattern);

                // A method such as OnNameChanged or OnNameChanging, when T has a property Name, is
                // a setter hook used by OverrideVirtualProperties and gets no command;
                // OnFooChanged with no Foo property still gets one.
                if (match != null && match.Success && baseType.GetProperty(match.Groups["property"].Value) != null)
                {
                    continue;
                }

                // For example, a method Save becomes the property SaveCommand.
                var name = method.Name + "Command";

                var propertyBuilder = typeBuilder.DefineProperty(name, PropertyAttributes.None, typeof(ICommand), Type.EmptyTypes);
                var getBuilder = typeBuilder.DefineMethod(
                    "get_" + name,
                    MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig,
                    typeof(ICommand),
                    Type.EmptyTypes);
                var getIl = getBuilder.GetILGenerator();
                // Pushes this as the delegate's target; the function pointer pushed next completes
                // the delegate constructor's two arguments.
                getIl.Emit(OpCodes.Ldarg_0);
                // A Task-returning method cannot be bound to an Action directly, so a private
                // wrapper calls it, passing on its one parameter if it has one, and drops the Task;
                // the work is started but never awaited, and its exceptions are not observed.
                if (method.ReturnType == typeof(System.Threading.Tasks.Task))
                {
                    // The wrapper's name contains angle brackets, which C# source cannot use, so
                    // it cannot clash with a member of T.
                    var nestedBuilder = typeBuilder.DefineMethod("<get_" + name + ">",
                                                                 MethodAttributes.Private | MethodAttributes.HideBySig,
                                                                 typeof(void),
                                                                 hasParameters ? new[] { typeof(object) } : Type.EmptyTypes);
                    nestedBuilder.SetCustomAttribute(typeof(CompilerGeneratedAttribute).GetConstructor(Type.EmptyTypes), new Byte[] { 1, 0, 0, 0 });
                    var nestedIl = nestedBuilder.GetILGenerator();
                    nestedIl.Emit(OpCodes.Ldarg_0);
                    if (hasParameters)
                    {
                        nestedIl.Emit(OpCodes.Ldarg_1);
                    }
                    nestedIl.Emit(OpCodes.Call, method);
                    nestedIl.Emit(OpCodes.Pop);
                    nestedIl.Emit(OpCodes.Ret);
                    getIl.Emit(OpCodes.Ldftn, nestedBuilder);
                }
                else
                {
                    // For a void method the delegate points straight at the base method.
                    getIl.Emit(OpCodes.Ldftn, method);
                }

                // A method with parameters is bound as Action<object>; IsValidCommand lets through
                // only those with exactly one parameter typed object.
                if (!hasParameters)
                {
                    // Delegate constructors take the target object and a native function pointer,
                    // which Ldarg_0 and Ldftn left on the stack; the new delegate is then passed
                    // to the DelegateCommand constructor taking that delegate type.
                    getIl.Emit(OpCodes.Newobj, typeof(Action).GetConstructor(new [] { typeof(object), typeof(IntPtr) }));
                    getIl.Emit(OpCodes.Newobj, typeof(Command.DelegateCommand).GetConstructor(new [] { typeof(Action) }));
                }
                else
                {
                    getIl.Emit(OpCodes.Newobj, typeof(Action<object>).GetConstructor(new[] { typeof(object), typeof(IntPtr) }));
                    getIl.Emit(OpCodes.Newobj, typeof(Command.DelegateCommand).GetConstructor(new[] { typeof(Action<object>) }));
                }
                getIl.Emit(OpCodes.Ret);

                propertyBuilder.SetGetMethod(getBuilder);
            }
        }

        // create decorated copy of supplied constructors
        private static FieldBuilder AddConstructors(Type type, TypeBuilder typeBuilder)
        {
            // Private and internal constructors are dropped because a subclass in another assembly
            // cannot call them; every copied constructor is public, even when the base one is
            // protected.
            var ctors = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                            .Where(t => t.IsPublic || t.IsFamily || t.IsFamilyOrAssembly)
                            .ToArray();

            if (!ctors.Any())
            {
                // Without an accessible constructor the subclass could not be constructed, so
                // emitting stops here.
                throw new Exception("Type has no accessible constructors: " + type.Name);
            }

            // One field is shared by all generated constructors and by the Dispose emitted in
            // ImplementIDisposable, which is why this method returns it.
            var disposedField = typeBuilder.DefineField("_disposed", typeof(Boolean), FieldAttributes.Private);
            foreach (var ctor in ctors)
            {
                var args = ctor.GetParameters();
                var ctorBuilder = typeBuilder.DefineConstructor(
                    MethodAttributes.Public,
                    CallingConventions.Standard,
                    args.Select(p => p.ParameterType).ToArray());
                var ctorIl = ctorBuilder.GetILGenerator();

                // Each constructor first clears _disposed, then forwards its arguments unchanged
                // to the matching base constructor; for example, a protected Vm(String name)
                // becomes a public constructor taking a String that calls base(name).
                ctorIl.Emit(OpCodes.Ldarg_0);
                ctorIl.Emit(OpCodes.Ldc_I4_0);
                ctorIl.Emit(OpCodes.Stfld, disposedField);
                ctorIl.Emit(OpCodes.Ldarg_0);
                for (var i = 0; i < args.Length; i++)
                {
                    // Argument 0 is this, so parameter i is loaded as argument i + 1.
                    ctorIl.Emit(OpCodes.Ldarg_S, i + 1);
                }
                ctorIl.Emit(OpCodes.Call, ctor);
                ctorIl.Emit(OpCodes.Ret);
            }

            return disposedField;
        }

        // creates dynamic sub-class of supplied base with M-V-VM helper functionality (INPC, commands, virtual properties & events)
        private static Type CreateMvvmClassOverride(Type type)
        {
            // The generated type lives in a separate dynamic assembly and must derive from T, so T
            // has to be visible outside its own assembly and inheritable.
            if (!type.IsPublic && !type.IsNestedPublic)
            {
                throw new Exception(String.Format("Cannot create dynamic class for internal class: {0}", type));
            }
            if (type.IsSealed)
            {
                throw new Exception(String.Format("Cannot create dynamic class for sealed class: {0}", type));
            }
            // The generated type declares these interfaces and their members itself, so T must not
            // already have them.
            if (typeof(IPluginViewModel).IsAssignableFrom(type))
            {
                throw new Exception("Type cannot implement IPluginViewModel");
            }
            if (typeof(INotifyPropertyChanged).IsAssignableFrom(type))
            {
                throw new Exception("Type cannot implement INotifyPropertyChanged");
            }

            // Order matters: AddConstructors supplies the disposed field, the PropertyChanged
            // field is needed by both RaisePropertyChanged and Dispose, and the
            // RaisePropertyChanged builder is called from the overridden setters; CreateType comes
            // last, after every member is defined.
            var typeBuilder = CreateTypeBuilder(type);
            var disposedField = AddConstructors(type, typeBuilder);

            FieldBuilder inpcField;
            ImplementINotifyPropertyChanged(typeBuilder, out inpcField);

            var raiseChangedMethod = ImplementIPluginViewModel(typeBuilder, inpcField);

            ImplementIDisposable(typeBuilder, inpcField, type, disposedField);

            OverrideVirtualProperties(typeBuilder, type, raiseChangedMethod);
            AddCommands(typeBuilder, type);

            var typ = typeBuilder.CreateType();
            if (WriteDll)
            {
                // Saving works only because GetModuleBuilder created the assembly with RunAndSave
                // access, which happens only when WriteDll was already true at that point.
                assemblyBuilder.Save(assemblyBuilder.GetName().Name + ".dll");
            }

            return typ;
        }

        private static TypeBuilder CreateTypeBuilder(Type type)
        {
            var moduleBuilder = GetModuleBuilder(type.Assembly);
            // T is already IDisposable through the class constraint; listing IDisposable again
            // makes the generated Dispose, declared as a new slot, the method the interface maps
            // to.
            var interfaces = new[] { typeof(INotifyPropertyChanged), typeof(IPluginViewModel), typeof(IDisposable) };
            // A GUID suffix gives the type a name of its own, for example Vm_1a2b....
            var typeName = type.Name + "_" + Guid.NewGuid().ToString().Replace('-', '_');
            var typeBuilder = moduleBuilder.DefineType(typeName, TypeAttributes.Public, type, interfaces);
            return typeBuilder;
        }

        // alters supplied ctor with correct generated type
        private static Expression GetCtorExpression(LambdaExpression ctorExpression, Type generatedType)
        {
            NewExpression newExpression;
            if ((newExpression = ctorExpression.Body as NewExpression) != null)
            {
                return GetNewExpression(generatedType, newExpression);
            }

            MemberInitExpression memberExpression;
            if ((memberExpression = ctorExpression.Body as MemberInitExpression) != null)
            {
                return Expression.MemberInit(GetNewExpression(generatedType, memberExpression.NewExpression), memberExpression.Bindings);
            }

            throw new ArgumentException("ctorExpression");
        }

        /// <summary>
        /// Null until the first Create; after that it holds the emitted subclass for this T.
        /// </summary>
        private static Type _generatedType;
        /// <summary>
        /// Created together with assemblyBuilder on the first GetModuleBuilder call and reused
        /// afterwards.
        /// </summary>
        private static ModuleBuilder _moduleBuilder;
        private static AssemblyBuilder assemblyBuilder;

        private static ModuleBuilder GetModuleBuilder(Assembly assembly)
        {
            if (_moduleBuilder == null)
            {
                // The GUID gives each closed generic's assembly its own name, since every T
                // defines a separate one.
                var assemblyName = new AssemblyName("Mvvm.DynamicTypes." + Guid.NewGuid());
                assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, WriteDll ? AssemblyBuilderAccess.RunAndSave : AssemblyBuilderAccess.Run);
                // With RunAndSave the module is also given a file name, which Save needs; the
                // false argument turns off symbol information.
                _moduleBuilder = WriteDll
                                     ? assemblyBuilder.DefineDynamicModule(assemblyName.Name + ".dll", assemblyName.Name + ".dll", false)
                                     : assemblyBuilder.DefineDynamicModule(assemblyName.Name + ".dll");
            }
            return _moduleBuilder;
        }

        private static NewExpression GetNewExpression(Type generatedType, NewExpression newExpression)
        {
            // Looks up the generated constructor with exactly the parameter types of the
            // constructor in the lambda; because AddConstructors copies each public or protected
            // base constructor with its signature, a match exists whenever the lambda's
            // constructor is one of those.
            var ctor = generatedType.GetConstructor(newExpression.Constructor.GetParameters()
                                                                 .Select(p => p.ParameterType)
                                                                 .ToArray() ?? Type.EmptyTypes);

            if (ctor == null)
            {
                throw new Exception("Could not find constructor.");
            }

            // The original argument expressions are reused, so they are evaluated when the
            // compiled lambda runs.
            return Expression.New(ctor, newExpression.Arguments);
        }

        /// <summary>
        /// Emits a Dispose whose body runs once. On the first call _disposed is false, so comparing
        /// it with 0 yields 1; the method then drops all PropertyChanged subscribers, calls T's
        /// Dispose and sets _disposed to true. On a later call the comparison yields 0, the branch
        /// jumps to the label, and only the flag is set again.
        /// </summary>
        private static void ImplementIDisposable(TypeBuilder typeBuilder, FieldBuilder inpcField, Type baseType, FieldBuilder disposedField)
        {
            const MethodAttributes attributes = MethodAttributes.Public
                                                | MethodAttributes.NewSlot | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig;

            var disposeMethod = typeBuilder.DefineMethod("Dispose", attributes, typeof(void), Type.EmptyTypes);

            var il = disposeMethod.GetILGenerator();
            il.DeclareLocal(typeof(Boolean));
            var returnLabel = il.DefineLabel();

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, disposedField);
            il.Emit(OpCodes.Ldc_I4_0);
            il.Emit(OpCodes.Ceq);
            il.Emit(OpCodes.Stloc_0);
            il.Emit(OpCodes.Ldloc_0);
            il.Emit(OpCodes.Brfalse_S, returnLabel);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Stfld, inpcField); // set INPC to null

            il.Emit(OpCodes.Ldarg_0);
            // Call binds non-virtually, so this runs T's Dispose and does not loop back into the
            // generated one.
            il.Emit(OpCodes.Call, baseType.GetMethod("Dispose")); // call base disposable method

            il.MarkLabel(returnLabel);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldc_I4_1);
            il.Emit(OpCodes.Stfld, disposedField); // set disposed to true

            il.Emit(OpCodes.Ret);
        }

        // implements INPC interface in a predefined way, in the derived type
        private static void ImplementINotifyPropertyChanged(TypeBuilder typeBuilder, out FieldBuilder inpcField)
        {
            // add PropertyChanged field
            inpcField = typeBuilder.DefineField(
                "PropertyChanged",
                typeof(PropertyChangedEventHandler),
                FieldAttributes.Private);

            // The event and its private backing field share the name PropertyChanged; the
            // accessors below read and write that field directly.
            var eventBuilder = typeBuilder.DefineEvent(
                "PropertyChanged",
                EventAttributes.None,
                typeof(PropertyChangedEventHandler));

            // add add_PropertyChanged method
            const MethodAttributes methodAttributes = MethodAttributes.Public
                                                      | MethodAttributes.NewSlot | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig
                                                      | MethodAttributes.SpecialName;

            var addBuilder = typeBuilder.DefineMethod(
                "add_PropertyChanged",
                methodAttributes,
                CallingConventions.Standard | CallingConventions.HasThis,
                typeof(void),
                new[] { typeof(PropertyChangedEventHandler) });

            var addIL = addBuilder.GetILGenerator();
            // Combine returns Delegate, hence the Castclass before storing; combining with a null
            // field yields just the new handler.
            var delegateCombine = typeof(Delegate).GetMethod("Combine", new[] { typeof(Delegate), typeof(Delegate) });
            // The first this is for the final Stfld and the second for reading the current field
            // value.
            addIL.Emit(OpCodes.Ldarg_0);
            addIL.Emit(OpCodes.Ldarg_0);
            addIL.Emit(OpCodes.Ldfld, inpcField);
            addIL.Emit(OpCodes.Ldarg_1);
            addIL.Emit(OpCodes.Call, delegateCombine);
            addIL.Emit(OpCodes.Castclass, typeof(PropertyChangedEventHandler));
            addIL.Emit(OpCodes.Stfld, inpcField);
            addIL.Emit(OpCodes.Ret);

            eventBuilder.SetAddOnMethod(addBuilder);

            // add remove_PropertyChanged method
            var removeBuilder = typeBuilder.DefineMethod(
                "remove_PropertyChanged",
                methodAttributes,
                CallingConventions.Standard | CallingConventions.HasThis,
                typeof(void),
                new[] { typeof(PropertyChangedEventHandler) });

            var removeIL = removeBuilder.GetILGenerator();
            // Remove returns null once the last handler is gone, leaving the field null so
            // RaisePropertyChanged skips the invoke.
            var delegateRemove = typeof(Delegate).GetMethod("Remove", new[] { typeof(Delegate), typeof(Delegate) });
            removeIL.Emit(OpCodes.Ldarg_0);
            removeIL.Emit(OpCodes.Ldarg_0);
            removeIL.Emit(OpCodes.Ldfld, inpcField);
            removeIL.Emit(OpCodes.Ldarg_1);
            removeIL.Emit(OpCodes.Call, delegateRemove);
            removeIL.Emit(OpCodes.Castclass, typeof(PropertyChangedEventHandler));
            removeIL.Emit(OpCodes.Stfld, inpcField);
            removeIL.Emit(OpCodes.Ret);

            eventBuilder.SetRemoveOnMethod(removeBuilder);
        }

        // implements RaisePropertyChanged of IPluginViewModel, raising the INPC event
        private static MethodBuilder ImplementIPluginViewModel(TypeBuilder typeBuilder, FieldBuilder inpcField)
        {
            const MethodAttributes methodAttributes = MethodAttributes.Public
                                                      | MethodAttributes.NewSlot | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig;

            // implement RaisePropertyChanged
            var baseMethod = typeof(IPluginViewModel).GetMethod("RaisePropertyChanged");
            var args = baseMethod.GetParameters();

            // Copies the name, return type and parameter types of
            // IPluginViewModel.RaisePropertyChanged so this method implements that interface
            // member; the setters emitted in OverrideVirtualProperties call it directly.
            var raisePropertyChangedMethod = typeBuilder.DefineMethod(
                baseMethod.Name,
                methodAttributes,
                baseMethod.ReturnType,
                args.Select(p => p.ParameterType).ToArray());

            for (var i = 0; i < args.Length; i++)
            {
                // Parameter positions start at 1 because position 0 is the return value.
                raisePropertyChangedMethod.DefineParameter(i + 1, ParameterAttributes.None, args[i].Name);
            }

            var raisePropChangedIL = raisePropertyChangedMethod.GetILGenerator();
            var jumpLabel = raisePropChangedIL.DefineLabel();
            var propertyChangedEventArgsCtor = typeof(PropertyChangedEventArgs).GetConstructor(new[] { typeof(string) });
            // The handler is read once into a local, so the null check and the Invoke use the same
            // delegate even if a handler is removed in between.
            raisePropChangedIL.DeclareLocal(typeof(PropertyChangedEventHandler));
            raisePropChangedIL.Emit(OpCodes.Ldarg_0);
            raisePropChangedIL.Emit(OpCodes.Ldfld, inpcField);
            raisePropChangedIL.Emit(OpCodes.Stloc_0);
            raisePropChangedIL.Emit(OpCodes.Ldloc_0);
            raisePropChangedIL.Emit(OpCodes.Brfalse, jumpLabel);
            raisePropChangedIL.Emit(OpCodes.Ldloc_0);
            raisePropChangedIL.Emit(OpCodes.Ldarg_0);
            // The sender is this, and argument 1, the property name, is wrapped in a new
            // PropertyChangedEventArgs.
            raisePropChangedIL.Emit(OpCodes.Ldarg_1);
            raisePropChangedIL.Emit(OpCodes.Newobj, propertyChangedEventArgsCtor);
            raisePropChangedIL.Emit(OpCodes.Callvirt, typeof(PropertyChangedEventHandler).GetMethod("Invoke"));
            raisePropChangedIL.MarkLabel(jumpLabel);
            raisePropChangedIL.Emit(OpCodes.Ret);

            return raisePropertyChangedMethod;
        }

        /// <summary>
        /// Decides which methods get a command. For example, public void Save() and public Task
        /// Load(object arg) qualify. Save(String s), static methods, property accessors and methods
        /// declared by Object do not, and neither does Dispose or any method for which T already
        /// has a property or method named with the Command suffix.
        /// </summary>
        private static Boolean IsValidCommand(MethodInfo m, Type baseType)
        {
            var possibleName = m.Name + "Command";
            return
                m.IsPublic &&
                !m.IsStatic &&
                (m.ReturnType == typeof(void) || m.ReturnType == typeof(Task)) &&
                (m.GetParameters().Length == 0 ||
                 m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(object)) &&
                !m.IsSpecialName &&
                m.DeclaringType != typeof(Object) &&
                baseType.GetProperty(possibleName) == null &&
                baseType.GetMethod(possibleName) == null &&
                m.Name != "Dispose";
        }

        // overrides any base type virtual property with an INPC-raising implementation
        private static void OverrideVirtualProperties(TypeBuilder typeBuilder, Type baseType, MethodBuilder raiseChangedMethod)
        {
            // Only public properties with a readable, overridable getter are taken; if the getter
            // is virtual but the setter is not, only the getter is overridden.
            var properties = baseType.GetProperties().Where(p => p.CanRead && p.GetMethod.IsVirtual && !p.GetMethod.IsFinal);
            foreach (var property in properties)
            {
                var propertyBuilder = typeBuilder.DefineProperty(property.Name, PropertyAttributes.None, property.PropertyType, Type.EmptyTypes);
                var getBuilder = typeBuilder.DefineMethod(
                    "get_" + property.Name,
                    MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig | MethodAttributes.Virtual,
                    property.PropertyType,
                    Type.EmptyTypes);

                var getIL = getBuilder.GetILGenerator();
                getIL.Emit(OpCodes.Ldarg_0);
                // Call is non-virtual, so the override runs T's getter instead of recursing into
                // itself.
                getIL.Emit(OpCodes.Call, property.GetMethod);
                getIL.Emit(OpCodes.Ret);

                propertyBuilder.SetGetMethod(getBuilder);
                // Builds an expression tree only to obtain the MethodInfo of the static
                // Object.Equals(Object, Object); the null constants are never evaluated.
                var equals = Expression.Lambda<Action>(Expression.Call(null, typeof(Object).GetMethod("Equals", new[] { typeof(Object), typeof(Object) }), Expression.Constant(null, typeof(Object)), Expression.Constant(null, typeof(Object)))).Body as MethodCallExpression;

                //property may not have set
                if (property.SetMethod != null && !property.SetMethod.IsFinal && property.SetMethod.IsVirtual)
                {
                    var setBuilder = typeBuilder.DefineMethod(
                        "set_" + property.Name,
                        MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig | MethodAttributes.Virtual,
                        typeof(void),
                        new[] { property.PropertyType });

                    setBuilder.DefineParameter(1, ParameterAttributes.None, "value");

                    // Trace for an Int32 property Count holding 3: setting 3 boxes both values,
                    // Equals returns true and the setter returns with no base call and no event.
                    // Setting 4 stores 3 in local 0, calls OnCountChanging(4), then the base
                    // setter, then RaisePropertyChanged("Count"), then OnCountChanged(3).
                    var setIL = setBuilder.GetILGenerator();
                    var endMarker = setIL.DefineLabel();
                    setIL.DeclareLocal(property.PropertyType);
                    setIL.DeclareLocal(property.PropertyType);
                    setIL.Emit(OpCodes.Nop);
                    setIL.Emit(OpCodes.Ldarg_0); // stack: this | current
                    setIL.Emit(OpCodes.Call, property.GetMethod); // stack: current
                    if (property.PropertyType.IsValueType)
                    {
                        // Value types are boxed so both values fit Object.Equals, which counts two
                        // nulls as equal and otherwise defers to the current value's Equals.
                        setIL.Emit(OpCodes.Box, property.PropertyType);
                    }
                    setIL.Emit(OpCodes.Ldarg_1); // stack: current | value
                    if (property.PropertyType.IsValueType)
                    {
                        setIL.Emit(OpCodes.Box, property.PropertyType);
                    }
                    setIL.Emit(OpCodes.Call, equals.Method); // stack: bool
                    setIL.Emit(OpCodes.Brtrue_S, endMarker);

                    setIL.Emit(OpCodes.Ldarg_0); // stack: this
                    setIL.Emit(OpCodes.Call, property.GetMethod); // stack: current
                    // The value before the change is kept in local 0 for the Changed hook.
                    setIL.Emit(OpCodes.Stloc_0);

                    // invoke on changing if exists
                    var onChanging = baseType.GetMethod("On" + property.Name + "Changing", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                    // A hook is called when the base type declares it and a subclass in the generated
                    // assembly can reach it (public, protected or protected internal); it receives
                    // the new value only when it takes exactly one parameter of the property's type.
                    if (onChanging != null && (onChanging.IsPublic || onChanging.IsFamilyOrAssembly || onChanging.IsFamily))
                    {
                        setIL.Emit(OpCodes.Ldarg_0);
                        var pars = onChanging.GetParameters();
                        if (pars.Length == 1 && pars[0].ParameterType == property.PropertyType)
                        {
                            setIL.Emit(OpCodes.Ldarg_1);
                        }
                        setIL.Emit(OpCodes.Call, onChanging);
                        setIL.Emit(OpCodes.Nop);
                    }

                    setIL.Emit(OpCodes.Ldarg_0); // stack: this
                    setIL.Emit(OpCodes.Ldarg_1); // stack: this | value
                    // Call rather than Callvirt runs T's setter directly, so the set does not loop
                    // back into this override.
                    setIL.Emit(OpCodes.Call, property.SetMethod);
                    setIL.Emit(OpCodes.Nop);

                    setIL.Emit(OpCodes.Ldarg_0); // stack: this
                    // The property name is written into the IL as a string literal.
                    setIL.Emit(OpCodes.Ldstr, property.Name); // stack: this | "property"
                    setIL.Emit(OpCodes.Call, raiseChangedMethod); // no stack
                    setIL.Emit(OpCodes.Nop);

                    // invoke on changed if exists
                    var onChanged = baseType.GetMethod("On" + property.Name + "Changed", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                    if (onChanged != null && (onChanged.IsPublic || onChanged.IsFamilyOrAssembly || onChanged.IsFamily))
                    {
                        setIL.Emit(OpCodes.Ldarg_0);
                        var pars = onChanged.GetParameters();
                        if (pars.Length == 1 && pars[0].ParameterType == property.PropertyType)
                        {
                            // The Changed hook receives the old value saved in local 0, not the
                            // new one.
                            setIL.Emit(OpCodes.Ldloc_0);
                        }
                        setIL.Emit(OpCodes.Call, onChanged); // run any custom onPropertyNameChanged custom code
                        setIL.Emit(OpCodes.Nop);
                    }

                    // Reached directly when the old and new values are equal, skipping the hooks,
                    // the set and the notification.
                    setIL.MarkLabel(endMarker);
                    setIL.Emit(OpCodes.Ret);

                    propertyBuilder.SetSetMethod(setBuilder);
                }
            }
        }

        /// <summary>
        /// Rejects a null lambda, or a body that is neither new T(...) nor new T(...) { ... },
        /// before the attribute check and before any type is emitted.
        /// </summary>
        private static void ValidateCtorExpression(Expression<Func<T>> ctorExpression)
        {
            if (ctorExpression == null)
            {
                throw new ArgumentNullException("ctorExpression");
            }
            if (!(ctorExpression.Body is NewExpression) && !(ctorExpression.Body is MemberInitExpression))
            {
                throw new Exception("Constructor expression can only be of NewExpression type.");
            }
        }

        #endregion
    }
}
