// Replacement for MonoMod: reads a method's IL with Mono.Cecil, lets manipulators rewrite it
// through a cursor, and compiles the result with System.Reflection.Emit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;
using MonoMod.Cil;
using Emit = System.Reflection.Emit;

namespace MonoMod.Cil
{
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        public readonly MethodDefinition Method;
        /// <summary>Reflection members, or locals' types, behind Cecil objects.</summary>
        internal readonly Dictionary<object, object> Reflected = new();

        public ILContext(MethodBase from)
        {
            Method = (MethodDefinition)ModuleDefinition.ReadModule(from.Module.FullyQualifiedName).LookupToken(from.MetadataToken);
            Method.Body.SimplifyMacros();
            foreach (LocalVariableInfo local in from.GetMethodBody().LocalVariables)
            {
                Reflected[Method.Body.Variables[local.LocalIndex]] = local.LocalType;
            }
        }
    }

    public class ILCursor
    {
        private static readonly List<Delegate> delegates = new();
        private readonly ILContext context;
        private int index;

        public ILCursor(ILContext il) => context = il;

        private Mono.Cecil.Cil.MethodBody Body => context.Method.Body;

        /// <summary>Moves before the next run of instructions that match, one predicate each; throws if none.</summary>
        public ILCursor GotoNext(params Func<Instruction, bool>[] predicates)
        {
            for (; index + predicates.Length <= Body.Instructions.Count; index++)
            {
                if (predicates.Select((match, offset) => match(Body.Instructions[index + offset])).All(matched => matched))
                {
                    return this;
                }
            }
            throw new KeyNotFoundException(context.Method.FullName);
        }

        private ILCursor Insert(Instruction instruction)
        {
            Body.Instructions.Insert(index++, instruction);
            return this;
        }

        /// <summary>Inserts before the cursor's instruction, which stays next.</summary>
        public ILCursor Emit(OpCode opcode) => Insert(Instruction.Create(opcode));

        public ILCursor Emit(OpCode opcode, int value) => Insert(Body.GetILProcessor().Create(opcode, value));

        /// <summary>Calls the delegate with the values on the stack and leaves its result there.</summary>
        public void EmitDelegate<T>(T callback) where T : Delegate
        {
            MethodInfo invoke = typeof(T).GetMethod("Invoke");
            VariableDefinition[] arguments = invoke.GetParameters().Select(parameter => AddLocal(parameter.ParameterType)).ToArray();
            foreach (VariableDefinition argument in arguments.Reverse())
            {
                Insert(Instruction.Create(OpCodes.Stloc, argument));
            }
            Emit(OpCodes.Ldc_I4, delegates.Count);
            delegates.Add(callback);
            Insert(Instruction.Create(OpCodes.Call, Import(typeof(ILCursor).GetMethod(nameof(GetDelegate)).MakeGenericMethod(typeof(T)))));
            foreach (VariableDefinition argument in arguments)
            {
                Insert(Instruction.Create(OpCodes.Ldloc, argument));
            }
            Insert(Instruction.Create(OpCodes.Callvirt, Import(invoke)));
        }

        public static T GetDelegate<T>(int id) where T : Delegate => (T)delegates[id];

        private VariableDefinition AddLocal(Type type)
        {
            VariableDefinition local = Reflect(new VariableDefinition(context.Method.Module.ImportReference(type)), type);
            Body.Variables.Add(local);
            return local;
        }

        private MethodReference Import(MethodInfo method) => Reflect(context.Method.Module.ImportReference(method), method);

        private T Reflect<T>(T cecil, object reflected)
        {
            context.Reflected[cecil] = reflected;
            return cecil;
        }
    }

    public static class ILPatternMatchingExt
    {
        /// <summary>
        /// Only the long ldloc form matches here, unlike MonoMod, which also matches ldloc.s and
        /// ldloc.0 to ldloc.3; SimplifyMacros in ILContext rewrites those short forms to ldloc
        /// first.
        /// </summary>
        public static bool MatchLdloc(this Instruction instr, out int value)
        {
            value = instr.OpCode == OpCodes.Ldloc ? ((VariableDefinition)instr.Operand).Index : -1;
            return value >= 0;
        }

        public static bool MatchCallvirt<T>(this Instruction instr, string name) => instr.OpCode == OpCodes.Callvirt
            && instr.Operand is MethodReference method && method.Name == name && method.DeclaringType.FullName == typeof(T).FullName;
    }
}

namespace MonoMod.RuntimeDetour
{
    /// <summary>Applies a manipulator to a static method's IL, without branches, and compiles the result.</summary>
    public class ILHook
    {
        private static readonly Dictionary<short, Emit.OpCode> opCodes =
            typeof(Emit.OpCodes).GetFields().Select(field => (Emit.OpCode)field.GetValue(null)).ToDictionary(opcode => opcode.Value);
        private readonly MethodInfo from;
        private readonly ILContext context;

        /// <summary>
        /// Unlike MonoMod, whose ILHook detours the method so that its callers run the rewritten
        /// IL, this stub only rewrites a Cecil copy; the method itself stays unchanged, and the new
        /// body can be reached only through Generate.
        /// </summary>
        public ILHook(MethodInfo from, ILContext.Manipulator manipulator)
        {
            this.from = from;
            context = new ILContext(from);
            manipulator(context);
        }

        public T Generate<T>() where T : Delegate
        {
            Emit.DynamicMethod method = new(from.Name, from.ReturnType, from.GetParameters().Select(p => p.ParameterType).ToArray(), from.DeclaringType, true);
            Emit.ILGenerator il = method.GetILGenerator();
            Dictionary<object, object> operands = new(context.Reflected);
            foreach (VariableDefinition variable in context.Method.Body.Variables)
            {
                operands[variable] = il.DeclareLocal((Type)context.Reflected[variable]);
            }
            foreach (Instruction instr in context.Method.Body.Instructions)
            {
                object operand = instr.Operand switch
                {
                    ParameterDefinition parameter => (short)parameter.Index,
                    MemberReference member when !operands.ContainsKey(member) => from.Module.ResolveMember(member.MetadataToken.ToInt32()),
                    object other when operands.TryGetValue(other, out object found) => found,
                    _ => instr.Operand,
                };
                if (operand == null)
                {
                    il.Emit(opCodes[instr.OpCode.Value]);
                }
                else
                {
                    il.Emit(opCodes[instr.OpCode.Value], (dynamic)operand);
                }
            }
            return (T)method.CreateDelegate(typeof(T));
        }
    }
}
