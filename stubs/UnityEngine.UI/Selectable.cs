// Stand-in for Unity UI (UnityEngine.UI): Selectable, the base of interactive UI, with its target graphic, colours and the one current selection.
namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        // Unity keeps the selection in the EventSystem; there is none here, so the one selected
        // Selectable is kept in a static, and selecting another deselects it.
        private static Selectable s_CurrentSelected;

        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Graphic m_TargetGraphic;

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        public Image image
        {
            get { return m_TargetGraphic as Image; }
        }

        internal bool IsSelected
        {
            get { return ReferenceEquals(s_CurrentSelected, this); }
        }

        protected virtual void Awake()
        {
            // As in Unity, a Selectable without a target graphic takes the Graphic on its own object.
            if (m_TargetGraphic == null)
            {
                m_TargetGraphic = GetComponent<Graphic>();
            }
        }

        public virtual void Select()
        {
            if (IsSelected)
            {
                return;
            }
            Selectable previous = s_CurrentSelected;
            s_CurrentSelected = this;
            if (previous != null)
            {
                previous.OnDeselected();
            }
            OnSelected();
        }

        protected virtual void OnSelected()
        {
        }

        protected virtual void OnDeselected()
        {
        }
    }
}
