// Stand-in for Mirror's weaver (Mirror.Weaver): of what the weaver does to the compiled scripts, only that a
// [Command], [ClientRpc] or [TargetRpc] method's body runs as a message's handler does: an exception in it is logged
// (UnityEngine.Debug.LogException) and the caller, its sender, goes on. The other weaver-made members are written by
// hand beside their fields (see the README). Usage: Mirror.Weaver <assembly>; an assembly woven once is left as it is.
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

static class Program
{
    static readonly string[] s_RemoteAttributes = { "Mirror.CommandAttribute", "Mirror.ClientRpcAttribute", "Mirror.TargetRpcAttribute" };
    const string WovenMarker = "Mirror.GeneratedNetworkCode";

    static int Main(string[] args)
    {
        string path = args[0];
        bool symbols = File.Exists(Path.ChangeExtension(path, ".pdb"));
        var resolver = new DefaultAssemblyResolver();
        resolver.AddSearchDirectory(Path.GetDirectoryName(path));
        using (var assembly = AssemblyDefinition.ReadAssembly(path, new ReaderParameters { ReadWrite = true, ReadSymbols = symbols, AssemblyResolver = resolver }))
        {
            ModuleDefinition module = assembly.MainModule;
            if (module.GetType(WovenMarker) != null) return 0;

            AssemblyNameReference stubs = module.AssemblyReferences.First(r => r.Name == "Stubs");
            var exception = new TypeReference("System", "Exception", module, module.TypeSystem.CoreLibrary);
            var logException = new MethodReference("LogException", module.TypeSystem.Void, new TypeReference("UnityEngine", "Debug", module, stubs));
            logException.Parameters.Add(new ParameterDefinition(exception));

            int woven = 0;
            foreach (MethodDefinition method in module.GetTypes().SelectMany(t => t.Methods))
            {
                if (!method.HasBody || method.ReturnType.MetadataType != MetadataType.Void
                    || !method.CustomAttributes.Any(a => s_RemoteAttributes.Contains(a.AttributeType.FullName))) continue;
                Isolate(method, exception, logException);
                woven++;
            }

            module.Types.Add(new TypeDefinition("Mirror", "GeneratedNetworkCode", TypeAttributes.NotPublic | TypeAttributes.Abstract | TypeAttributes.Sealed, module.TypeSystem.Object));
            assembly.Write(new WriterParameters { WriteSymbols = symbols });
            Console.WriteLine($"Mirror.Weaver: {woven} remote calls in {Path.GetFileName(path)} run as message handlers.");
        }
        return 0;
    }

    /// <summary>Wraps the body in try { body } catch (Exception e) { Debug.LogException(e); }.</summary>
    static void Isolate(MethodDefinition method, TypeReference exception, MethodReference logException)
    {
        MethodBody body = method.Body;
        body.SimplifyMacros();
        ILProcessor il = body.GetILProcessor();
        Instruction end = il.Create(OpCodes.Ret);
        foreach (Instruction ret in body.Instructions.Where(i => i.OpCode == OpCodes.Ret).ToList())
        {
            ret.OpCode = OpCodes.Leave;
            ret.Operand = end;
        }

        Instruction tryStart = body.Instructions[0];
        Instruction handler = il.Create(OpCodes.Call, logException);
        il.Append(handler);
        il.Append(il.Create(OpCodes.Leave, end));
        il.Append(end);
        body.ExceptionHandlers.Add(new ExceptionHandler(ExceptionHandlerType.Catch)
        {
            TryStart = tryStart,
            TryEnd = handler,
            HandlerStart = handler,
            HandlerEnd = end,
            CatchType = exception,
        });
        body.OptimizeMacros();
    }
}
