// Replacement for MonoMod.Cil: ILContext and ILCursor over the IL of a live method. The real work is
// handed on to Lib.Harmony: a manipulator runs as a Harmony transpiler over the method's
// instructions, and Harmony puts the patched method in place of the original.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace MonoMod.Cil;

public class ILContext
{
    public delegate void Manipulator(ILContext il);

    private static readonly Harmony harmony = new Harmony("monomod.cil.replacement");

    internal readonly List<CodeInstruction> instrs;
    internal readonly ILGenerator generator;

    private ILContext(IEnumerable<CodeInstruction> instrs, ILGenerator generator)
    {
        this.instrs = instrs.ToList();
        this.generator = generator;
    }

    // The manipulators given for each method, run in turn by its transpiler.
    private static readonly Dictionary<MethodBase, Manipulator> manipulators = new Dictionary<MethodBase, Manipulator>();

    // Patches the method at once; an exception thrown by the manipulator comes out of here.
    internal static void Apply(MethodBase method, Manipulator manipulator)
    {
        manipulators[method] = manipulators.GetValueOrDefault(method) + manipulator;
        try
        {
            harmony.Patch(method, transpiler: new HarmonyMethod(typeof(ILContext).GetMethod(nameof(Transpile), BindingFlags.NonPublic | BindingFlags.Static)));
        }
        catch
        {
            manipulators[method] -= manipulator;
            throw;
        }
    }

    private static IEnumerable<CodeInstruction> Transpile(IEnumerable<CodeInstruction> instructions, ILGenerator generator, MethodBase original)
    {
        var il = new ILContext(instructions, generator);
        manipulators[original](il);
        return il.instrs;
    }
}

public enum MoveType { Before, After }

public class ILLabel
{
    internal readonly Label label;

    internal ILLabel(Label label) => this.label = label;
}

public class ILCursor
{
    // Mono.Cecil's opcodes and System.Reflection.Emit's share their values.
    private static readonly Dictionary<short, OpCode> opCodes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
        .Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

    private readonly ILContext context;
    private int index;
    // Labels marked where the cursor stands; they pass to an instruction emitted there.
    private readonly List<Label> marked = new List<Label>();

    public ILCursor(ILContext context) => this.context = context;

    public ILCursor GotoNext(params Func<CodeInstruction, bool>[] predicates) => this.GotoNext(MoveType.Before, predicates);

    // Searches from the instruction that the cursor stands before for a run that the predicates match in turn.
    public ILCursor GotoNext(MoveType moveType, params Func<CodeInstruction, bool>[] predicates)
    {
        var instrs = this.context.instrs;
        for (var i = this.index; i + predicates.Length <= instrs.Count; i++)
        {
            if (predicates.Select((match, k) => match(instrs[i + k])).All(matched => matched))
            {
                this.index = moveType == MoveType.After ? i + predicates.Length : i;
                this.marked.Clear();
                return this;
            }
        }
        throw new KeyNotFoundException("ILCursor.GotoNext: no instruction matches");
    }

    public ILCursor Emit(Mono.Cecil.Cil.OpCode opcode) => this.Insert(new CodeInstruction(opCodes[opcode.Value]));

    public ILCursor Emit(Mono.Cecil.Cil.OpCode opcode, ILLabel label) => this.Insert(new CodeInstruction(opCodes[opcode.Value], label.label));

    public ILCursor EmitDelegate<T>(T cb) where T : Delegate => this.Insert(CodeInstruction.CallClosure(cb));

    public ILLabel DefineLabel() => new ILLabel(this.context.generator.DefineLabel());

    public void MarkLabel(ILLabel label)
    {
        this.context.instrs[this.index].labels.Add(label.label);
        this.marked.Add(label.label);
    }

    private ILCursor Insert(CodeInstruction instruction)
    {
        foreach (var label in this.marked)
        {
            this.context.instrs[this.index].labels.Remove(label);
        }
        instruction.labels.AddRange(this.marked);
        this.marked.Clear();
        this.context.instrs.Insert(this.index++, instruction);
        return this;
    }
}

public static class ILPatternMatchingExt
{
    public static bool MatchCallOrCallvirt<T>(this CodeInstruction instr, string name) =>
        (instr.opcode == OpCodes.Call || instr.opcode == OpCodes.Callvirt) && instr.operand is MethodInfo method &&
        method.DeclaringType == typeof(T) && method.Name == name;
}
