// Stand-in for the interop interfaces and enums of the common library Lornevia.CommonAndInterfaces
// (Interop.*), which is not in this repository: only the members that the dialogs call.
using System;

namespace Lornevia.CommonAndInterfaces.Interop.MmiManagement
{
    public interface IFormControl
    {
        void Initialize(object p);
        uint Activate(int lModeless);
    }

    public enum UserAction
    {
        USERACTION_OK = 0,
        USERACTION_CANCEL = 1
    }

    public interface IDataSourceObserver
    {
        void NotifyActiveSourceChanged(string bstrServerApplication);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.Parameter2
{
    public interface IParameterServerDN
    {
        void GetParameter_r(string bstrName, IParameterSubscriber2 pSubscriber, ref int plCookie, ref int plReserved);
        void SetParameterByTime_r(string bstrName, object vValue, ulong dwlTime, object pIUnkSubscriber, ref int plCookie, ref int plReserved);
    }

    public interface IParameterServer : IParameterServerDN
    {
    }

    public interface IParameterSubscriber2
    {
        void NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam);
        void NotifyValueChanged(int lCookie, object vPar, ulong dwlTime, object pIUnkParam);
    }

    public interface IParameter
    {
        void GetAttribute(string bstrAttribName, ref object pvAttribValue);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.ComponentManagement
{
    public interface IComponentIntegrator
    {
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.HelpManagement
{
    public interface IHelpMgr
    {
        void ShowHelp(object pOwner, string bstrTopic);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement
{
    public interface IStatusMessageSink3
    {
        void PostMessage(string bstrMessage);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage
{
    public interface IStructuredParameterStorage2
    {
        object GetValue(string bstrName);
        void SetValue(string bstrName, object vValue);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.PersistState
{
    public interface IPersistState
    {
        void LoadState(object pUnkStateContext, bool bPartialLoad, object pIUnkClientsEnum);
        void SaveState(object pUnkStateContext, bool bPartialSave, object pIUnkClientsEnum);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.EKDefinitions
{
    public enum EK_SYNCR_MODE_BITS
    {
        SYNCR_INTERNAL_MODE = 0x01,
        SYNCR_ALTERNATING = 0x02,
        SYNCR_OUTPUT_TRIGGER = 0x04,
        SYNCR_INPUT_TRIGGER = 0x08,
        SYNCR_SINGLE_STEP = 0x10,
        SYNCR_STOPPED = 0x20
    }

    public enum enumExternalTrig
    {
        icNoTrigging = 0,
        icTurbo = 1,
        icActive = 2
    }
}
