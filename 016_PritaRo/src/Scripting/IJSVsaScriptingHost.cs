using Microsoft.JScript.Vsa;

namespace PritaRo.Scripting
{
    /// <summary>
    /// A title object's script as its IDE sees it: the engine's site, the code, compile with the errors listed,
    /// and the name the IDE shows.
    /// </summary>
    public interface IJSVsaScriptingHost : IJSVsaSite
    {
        string Name { get; }

        ScriptCode ScriptCode { get; }

        /// <summary>Takes <paramref name="source"/> as the script's text and compiles it; true when it compiled clean.</summary>
        bool Compile(string source);

        /// <summary>The errors of the last compile.</summary>
        IJSVsaError[] CompileErrors { get; }
    }
}
