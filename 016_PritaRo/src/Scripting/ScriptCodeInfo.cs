using DrasaNor;

namespace PritaRo.Scripting
{
    /// <summary>Who made a script (the developer certificate) and what it is (the script information).</summary>
    public class ScriptCodeInfo
    {
        public ScriptCodeInfo(RenroNorCert cert, SLTitleScriptCert scriptCert)
        {
            Cert = cert;
            ScriptCert = scriptCert;
        }

        public RenroNorCert Cert { get; set; }

        public SLTitleScriptCert ScriptCert { get; set; }

        public ScriptCodeInfo Clone()
        {
            return new ScriptCodeInfo(Cert.IsEncrypted() ? Cert : Cert.Copy(), ScriptCert.Copy(ScriptCert.EngineVersion));
        }
    }
}
