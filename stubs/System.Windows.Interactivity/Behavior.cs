// Stand-in for System.Windows.Interactivity.Behavior / Behavior<T> (Expression Blend SDK), which
// no package registry here serves. Decisions: a behaviour is attached to one object at a time;
// Attach sets AssociatedObject and calls OnAttached, Detach calls OnDetaching and clears it.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// Base of the behaviours that Interaction.Behaviors attaches to an object.
    /// </summary>
    public abstract class Behavior : DependencyObject
    {
        private readonly Type associatedType;
        private DependencyObject associatedObject;

        internal Behavior(Type associatedType)
        {
            this.associatedType = associatedType;
        }

        /// <summary>
        /// The object the behaviour is attached to, or null.
        /// </summary>
        protected DependencyObject AssociatedObject
        {
            get { return associatedObject; }
        }

        /// <summary>
        /// Attaches the behaviour to the object.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == associatedObject)
            {
                return;
            }

            if (associatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached to another object.");
            }

            if (dependencyObject != null && !associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException("The behavior cannot be attached to an object of type " + dependencyObject.GetType().FullName + ".");
            }

            associatedObject = dependencyObject;
            OnAttached();
        }

        /// <summary>
        /// Detaches the behaviour from its object.
        /// </summary>
        public void Detach()
        {
            if (associatedObject == null)
            {
                return;
            }

            OnDetaching();
            associatedObject = null;
        }

        /// <summary>
        /// Called after the behaviour is attached.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called when the behaviour is being detached.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>
    /// A behaviour for objects of type T.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        /// <summary>
        /// The object the behaviour is attached to, or null.
        /// </summary>
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
