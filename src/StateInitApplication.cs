/*
 * Drives application start-up. Each update, once a GUI skin exists, it passes MagicApplication to
 * ControlNode.aFD.d, waits until it has no child states and loading reports FINISHED, then calls
 * b(). Load errors arrive as eV messages. These pass StateInitRetry to d, hand the application to
 * aFD.e, block completion and open a popup chosen by the wrapped exception's type.
 */
using System;
using e;
using UnityEngine;

public class StateInitApplication : State
{
    /// <summary>
    /// When true, the application may be passed to aFD.d even while child states exist; a() resets
    /// it to false.
    /// </summary>
    public bool CanAddApplicationWhileChildrenActive;

    /// <summary>
    /// Set when a load error arrives, so W never calls b() even after loading reports FINISHED,
    /// until a() clears it.
    /// </summary>
    private bool initFailed;

    public override void W()
    {
        base.UpdateOrdered();
        // Nothing proceeds until the application's GUI skin is loaded.
        if (MagicApplication.ag().GuiSkin == null)
        {
            return;
        }
        bool hasChildren = base.ChildList.Count != 0;
        // au() returning false means the application still has to be passed to aFD.d; with
        // children present this only happens if CanAddApplicationWhileChildrenActive is set.
        if (!MagicApplication.ag().au())
        {
            if (!hasChildren || CanAddApplicationWhileChildrenActive)
            {
                ControlNode.aFD.d(MagicApplication.ag());
            }
        }
        // Any child state holds back completion, so b() is only reached once ChildList is empty.
        if (hasChildren)
        {
            return;
        }
        if (ControlNode.aFD.af() == LoadingPhase.FINISHED && !initFailed)
        {
            b();
        }
    }

    public override void A(ControlNode argCallingNode)
    {
        base.A(argCallingNode);
        // Only a StateInitRetry calling in triggers a(this).
        if (argCallingNode is StateInitRetry)
        {
            a(this);
        }
    }

    public override void a()
    {
        base.a();
        CanAddApplicationWhileChildrenActive = false;
        initFailed = false;
    }

    public override void A(object message, ref bool handled)
    {
        base.A(message, ref handled);
        // Messages other than eV get only the base handling.
        if (!(message is eV loadError))
        {
            return;
        }
        d(State.ar<StateInitRetry>());
        MagicApplication magicApplication = State.ar<MagicApplication>();
        if (magicApplication.au())
        {
            ControlNode.aFD.e(State.ar<MagicApplication>());
        }
        initFailed = true;
        // The wrapped exception is rethrown so the catch clauses can dispatch on its type. Clauses
        // are tried top to bottom, so an exception matching several goes to the first. An eV
        // escapes this handler, and a type matching none propagates to the caller.
        if (loadError.A != null)
        {
            try
            {
                throw loadError.A;
            }
            catch (eV)
            {
                throw;
            }
            catch (j networkException)
            {
                A(State.ar<ErrorPopup>(), new global::e.H("Fatal network error: " + networkException.Message), networkException);
                return;
            }
            catch (r messageException)
            {
                A(State.ar<MessagePopup>(), new global::e.H(messageException.Message), messageException);
                return;
            }
            catch (global::e.C popupException)
            {
                State.A<ExceptionMessagePopup>(new global::e.H(popupException.Message), popupException);
                return;
            }
            catch (ApplicationException exception)
            {
                State.VisibleException = true;
                // A non-console DefaultExceptionState is cast to Popup and shown. With a console,
                // development builds show a fixed message and other builds show the exception
                // itself.
                if (!(State.DefaultExceptionState is ConsoleActive))
                {
                    A((Popup)State.DefaultExceptionState, exception);
                }
                else if (GlobalSettings.DEVELOPMENT)
                {
                    A(State.ar<MessagePopup>(), "Can not load the advertising data. Only development builds are stopping the workflow because there may be connection problems in the studio.");
                }
                else
                {
                    State.A<ExceptionMessagePopup>(exception);
                }
                return;
            }
        }
        // Without a wrapped exception the failure is treated as a connection problem: development
        // builds show the development-server popup, others the time-out text.
        if (GlobalSettings.DEVELOPMENT)
        {
            A(State.ar<ConnectionToDevelopmentServerErrorPopup>(), null);
        }
        else
        {
            State.A<ExceptionMessagePopup>(Strings.CONNECTION_TIME_OUT);
        }
    }
}
