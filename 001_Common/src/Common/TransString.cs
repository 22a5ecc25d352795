/*
 * Holds a text with a fixed Default and a changeable Translation. Every instance registers itself
 * with Common.Translation when it is created, and setting Translation calls Update so that
 * subclasses can show the new text.
 */
using Microsoft.Win32;
namespace Common
{
public class TransString {
	protected string _Default;
	protected string _Translation;
	public TransString (string def): this(def,true) {}
	public TransString (string def, bool init) {
		_Default = def;
		_Translation = def; Common.Translation.Add(this,init);
	}
	public string Default { get { return _Default; } }
	public string Translation { get { return _Translation; } set { _Translation = value; Update(); } }
	public virtual void Update() {}
	public static implicit operator string (TransString value) { return value._Translation; }
	public static implicit operator TransString (string value) { return new TransString(value); }
	public override string ToString() { return _Translation; }
}

}
