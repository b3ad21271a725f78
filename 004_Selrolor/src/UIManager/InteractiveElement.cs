using System.Collections.Generic;
using System;
using UnityEngine;

namespace UIManager
{
    /// <summary>
    /// Enable runs when the element is instantiated and Disable when it closes. TransitionOut can
    /// hand over to the next screen and then run the callbacks.
    /// </summary>
    public interface IInteractiveElement
    {
        /// <summary>
        /// The element will execute a transition in
        /// </summary>
        void TransitionIn();

        /// <summary>
        /// The element will execute a transition out before closing
        /// </summary>
        /// <param name="_nextScreen">The element is transitioning to be replace by _nextScreen</param>
        /// <param name="callbacks">After transition out this callbacks are called</param>
        void TransitionOut(IInteractiveElement _nextScreen = null, List<Action> callbacks = null);

        /// <summary>
        /// The element will automatically call this function when the element is instantiated.
        /// </summary>
        void Enable();

        /// <summary>
        /// The element will automatically call his function when the element is closing.
        /// </summary>
        void Disable();

        /// <summary>
        /// The payload defaults to null, so implementations must accept a call without one.
        /// </summary>
        void Open(UnityEngine.Object param = null);

        void Close(UnityEngine.Object param = null);
        Canvas getContainer();
    }

    /// <summary>
    /// Build ties a transition to one concrete InteractiveElement before either transition runs.
    /// </summary>
    public interface ITransition
    {
        /// <summary>
        /// The UIManager call this function just after instantiate the transition.
        /// </summary>
        /// <param name="target">The instantiated and initialized element which should be treated by this transition.</param>
        void Build(InteractiveElement target);

        /// <summary>
        /// The UIManager call this function when he want to run the transition in
        /// </summary>
        void TransitionIn();

        /// <summary>
        /// The UIManager call this function when he want to run the transition out
        /// </summary>
        void TransitionOut();
    }
}
