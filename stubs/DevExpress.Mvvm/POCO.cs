// Stand-in for DevExpress MVVM (POCO view models): written from this project's callers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.UI;

namespace DevExpress.Mvvm.POCO
{
    /// <summary>
    /// Creates a view model as an instance of a runtime subclass of its class. The subclass overrides
    /// every public virtual auto-property setter to raise PropertyChanged and then call
    /// On[Property]Changed(), overrides every [ServiceProperty] getter to resolve the service, and adds an
    /// [Method]Command property for every public void or Task method with at most one parameter, whose
    /// CanExecute is Can[Method].
    /// </summary>
    public static class ViewModelSource
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly ModuleBuilder module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("DevExpress.Mvvm.POCOTypes"), AssemblyBuilderAccess.Run).DefineDynamicModule("POCOTypes");
        private static readonly Dictionary<Type, Type> types = new Dictionary<Type, Type>();

        public static T Create<T>(Expression<Func<T>> constructorExpression)
        {
            NewExpression body = (NewExpression)constructorExpression.Body;
            object[] args = body.Arguments.Select(a => Expression.Lambda<Func<object>>(Expression.Convert(a, typeof(object))).Compile()()).ToArray();
            Type type;
            lock (types)
            {
                if (!types.TryGetValue(body.Type, out type))
                    types[body.Type] = type = BuildType(body.Type);
            }
            ConstructorInfo constructor = type.GetConstructor(body.Constructor.GetParameters().Select(p => p.ParameterType).ToArray());
            return (T)constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        private static Type BuildType(Type baseType)
        {
            Type[] interfaces = { typeof(INotifyPropertyChanged), typeof(ISupportServices), typeof(ISupportParentViewModel) };
            TypeBuilder type = module.DefineType(baseType.Name + "_" + types.Count, TypeAttributes.Public, baseType, interfaces);
            foreach (ConstructorInfo constructor in baseType.GetConstructors(Members).Where(c => c.IsPublic || c.IsFamily || c.IsFamilyOrAssembly))
            {
                Type[] parameters = constructor.GetParameters().Select(p => p.ParameterType).ToArray();
                EmitForward(type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, parameters).GetILGenerator(), parameters.Length, constructor);
            }
            // Each interface member hands on to the POCOState static of the same name without the underscore.
            foreach (MethodInfo method in interfaces.SelectMany(i => i.GetMethods()))
            {
                MethodBuilder implementation = Define(type, method.DeclaringType.Name + "." + method.Name, MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.NewSlot, method);
                EmitForward(implementation.GetILGenerator(), method.GetParameters().Length, typeof(POCOState).GetMethod(method.Name.Replace("_", ""), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase));
                type.DefineMethodOverride(implementation, method);
            }
            foreach (PropertyInfo property in baseType.GetProperties(Members))
            {
                MethodInfo getter = property.GetMethod, setter = property.SetMethod;
                ServicePropertyAttribute service = property.GetCustomAttribute<ServicePropertyAttribute>();
                if (getter == null || !getter.IsVirtual || getter.IsFinal)
                    continue;
                if (service != null && setter == null)
                    EmitServiceGetter(Define(type, getter.Name, Access(getter), getter).GetILGenerator(), property.PropertyType, service.SearchMode);
                else if (getter.IsPublic && setter != null && !setter.IsPrivate && !setter.IsAssembly && getter.IsDefined(typeof(CompilerGeneratedAttribute)))
                    EmitSetter(Define(type, setter.Name, Access(setter), setter).GetILGenerator(), property, baseType.GetMethod("On" + property.Name + "Changed", Members, null, Type.EmptyTypes, null));
            }
            foreach (MethodInfo method in baseType.GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                ParameterInfo[] parameters = method.GetParameters();
                string name = method.Name + "Command";
                if (method.IsSpecialName || method.IsGenericMethod || (method.ReturnType != typeof(void) && method.ReturnType != typeof(Task))
                    || parameters.Length > 1 || parameters.Any(p => p.ParameterType.IsByRef) || baseType.GetProperty(name, Members) != null)
                    continue;
                MethodBuilder getter = type.DefineMethod("get_" + name, MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig, typeof(ICommand), Type.EmptyTypes);
                ILGenerator il = getter.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldstr, method.Name);
                il.Emit(OpCodes.Call, typeof(POCOState).GetMethod(nameof(POCOState.GetCommand)));
                il.Emit(OpCodes.Ret);
                type.DefineProperty(name, PropertyAttributes.None, typeof(ICommand), null).SetGetMethod(getter);
            }
            return type.CreateType();
        }

        private static MethodAttributes Access(MethodInfo method) => method.Attributes & MethodAttributes.MemberAccessMask;

        private static MethodBuilder Define(TypeBuilder type, string name, MethodAttributes attributes, MethodInfo like)
        {
            return type.DefineMethod(name, attributes | MethodAttributes.Virtual | MethodAttributes.HideBySig, like.ReturnType, like.GetParameters().Select(p => p.ParameterType).ToArray());
        }

        /// <summary>
        /// Loads this and the first parameterCount arguments, calls target and returns.
        /// </summary>
        private static void EmitForward(ILGenerator il, int parameterCount, MethodBase target)
        {
            for (short i = 0; i <= parameterCount; i++)
                il.Emit(OpCodes.Ldarg, i);
            if (target is ConstructorInfo constructor)
                il.Emit(OpCodes.Call, constructor);
            else
                il.Emit(OpCodes.Call, (MethodInfo)target);
            il.Emit(OpCodes.Ret);
        }

        private static void EmitServiceGetter(ILGenerator il, Type serviceType, ServiceSearchMode searchMode)
        {
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldc_I4, (int)searchMode);
            il.Emit(OpCodes.Call, typeof(POCOViewModelExtensions).GetMethod(nameof(POCOViewModelExtensions.GetService)).MakeGenericMethod(serviceType));
            il.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// if (!Equals(base.Property, value)) { base.Property = value; RaisePropertyChanged; OnPropertyChanged(); }
        /// </summary>
        private static void EmitSetter(ILGenerator il, PropertyInfo property, MethodInfo onChanged)
        {
            Label done = il.DefineLabel();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, property.GetMethod);
            il.Emit(OpCodes.Box, property.PropertyType);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Box, property.PropertyType);
            il.Emit(OpCodes.Call, typeof(object).GetMethod(nameof(Equals), new[] { typeof(object), typeof(object) }));
            il.Emit(OpCodes.Brtrue, done);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, property.SetMethod);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldstr, property.Name);
            il.Emit(OpCodes.Call, typeof(POCOState).GetMethod(nameof(POCOState.RaisePropertyChanged)));
            // Only a parameterless public or protected On[Property]Changed is called; DevExpress
            // POCO also calls an overload taking the old value and an On[Property]Changing method,
            // which this stub ignores.
            if (onChanged != null && (onChanged.IsPublic || onChanged.IsFamily))
            {
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Callvirt, onChanged);
            }
            il.MarkLabel(done);
            il.Emit(OpCodes.Ret);
        }
    }

    /// <summary>
    /// What the generated subclasses keep per instance: handlers, services, parent and commands. Their
    /// members call these statics.
    /// </summary>
    public sealed class POCOState
    {
        private static readonly ConditionalWeakTable<object, POCOState> states = new ConditionalWeakTable<object, POCOState>();
        private readonly ConcurrentDictionary<string, ICommand> commands = new ConcurrentDictionary<string, ICommand>();
        private PropertyChangedEventHandler propertyChanged;
        private ServiceContainer services;
        private object parent;

        private static POCOState Of(object viewModel) => states.GetValue(viewModel, v => new POCOState { services = new ServiceContainer(v) });

        public static void AddPropertyChanged(object viewModel, PropertyChangedEventHandler handler) => Of(viewModel).propertyChanged += handler;

        public static void RemovePropertyChanged(object viewModel, PropertyChangedEventHandler handler) => Of(viewModel).propertyChanged -= handler;

        public static ServiceContainer GetServiceContainer(object viewModel) => Of(viewModel).services;

        public static object GetParentViewModel(object viewModel) => Of(viewModel).parent;

        public static void SetParentViewModel(object viewModel, object parent) => Of(viewModel).parent = parent;

        public static void RaisePropertyChanged(object viewModel, string propertyName)
        {
            Of(viewModel).propertyChanged?.Invoke(viewModel, new PropertyChangedEventArgs(propertyName));
        }

        public static ICommand GetCommand(object viewModel, string methodName)
        {
            return Of(viewModel).commands.GetOrAdd(methodName, name => CreateCommand(viewModel, name));
        }

        private static ICommand CreateCommand(object viewModel, string methodName)
        {
            MethodInfo method = viewModel.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public);
            MethodInfo can = viewModel.GetType().GetMethod("Can" + methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, method.GetParameters().Select(p => p.ParameterType).ToArray(), null);
            Func<object, bool> canExecute = null;
            if (can != null)
                canExecute = p => (bool)Invoke(viewModel, can, p);
            if (method.ReturnType == typeof(Task))
                return new AsyncCommand(p => (Task)Invoke(viewModel, method, p), canExecute);
            return new DelegateCommand<object>(p => Invoke(viewModel, method, p), canExecute);
        }

        private static object Invoke(object viewModel, MethodInfo method, object parameter)
        {
            return method.Invoke(viewModel, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : new[] { parameter }, null);
        }
    }

    public static class POCOViewModelExtensions
    {
        public static bool IsInDesignMode(this object viewModel)
        {
            return WpfRuntime.Available && WpfRuntime.IsInDesignMode();
        }

        public static void RaisePropertyChanged<T, TProperty>(this T viewModel, Expression<Func<T, TProperty>> propertyExpression)
        {
            POCOState.RaisePropertyChanged(viewModel, ((MemberExpression)propertyExpression.Body).Member.Name);
        }

        /// <summary>
        /// Raises CanExecuteChanged of the command generated for the method that methodExpression calls.
        /// </summary>
        public static void RaiseCanExecuteChanged<T>(this T viewModel, Expression<Action<T>> methodExpression)
        {
            ((DelegateCommand<object>)POCOState.GetCommand(viewModel, ((MethodCallExpression)methodExpression.Body).Method.Name)).RaiseCanExecuteChanged();
        }

        public static TService GetService<TService>(this object viewModel, ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where TService : class
        {
            return ((ISupportServices)viewModel).ServiceContainer.GetService<TService>(searchMode);
        }

        public static TService GetRequiredService<TService>(this object viewModel) where TService : class
        {
            return viewModel.GetService<TService>() ?? throw new InvalidOperationException("Service " + typeof(TService).Name + " is not registered.");
        }
    }
}
