// Stand-in for UnityEngine.UI's Text: a legacy text label's string and font size.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] int m_FontSize = 14;

		public virtual string text
		{
			get => m_Text;
			set
			{
				value ??= string.Empty;
				if (m_Text != value) { m_Text = value; SetVerticesDirty(); }
			}
		}

		public int fontSize { get => m_FontSize; set => m_FontSize = value; }
	}
}
