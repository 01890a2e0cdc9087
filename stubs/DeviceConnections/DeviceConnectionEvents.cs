// Stand-in for the DeviceConnections library: the delegates and event arguments of the terminals' events.

using System;
using System.Collections;

namespace DeviceConnections
{
    public delegate void ConnectDevice(object sender, string deviceID);

    public delegate void DisconnectDevice(object sender, string deviceID);

    public delegate void ConnectDeviceEventHandler(object sender, DeviceConnErrorEventArgs e);

    public delegate void UserVerifyEventHandler(object sender, DeviceConnVerifyEventArgs e);

    public delegate void UserVerifyAnvizEventHandler(object sender, DeviceConnVerifyEventArgs e);

    public delegate void CardVerifyKimaldiEventHandler(object sender, CardVerifyKimaldiEventArgs e);

    public delegate void CardVerifyKimaldiButtonClickEventHandler(object sender, CardVerifyKimaldiButtonClickEventArgs e);

    public delegate void KimaldiOnDigitalInputEventHandler(object sender, KimaldiOnDigitalInputEventArgs e);

    public delegate void KimaldiOnKeyEventHandler(object sender, KimaldiOnKeyEventArgs e);

    public delegate void DoorStatusHandler(object sender, DoorStatusEventArgs e);

    public delegate void InbioEventTriggerHandler(object sender, InbioEventTriggerEventArgs e);

    public delegate void TagUHFReceivedHandler(object sender, TagUHFReceived e);

    public delegate void UHFReaderScheduleHandler(object sender, UHFReaderSchedule e);

    public delegate void LprPlateReceivedHandler(object sender, LprPlateReceived e);

    public delegate void CountPeopleReceivedHandler(object sender, CountPeopleReceived e);

    public delegate void ActiveTagReceivedEventHandler(object sender, ActiveTagReceivedEventArgs e);

    public delegate void ActiveTagCumulativeListReceivedEventHandler(object sender, ActiveTagCumulativeListReceivedEventArgs e);

    public delegate void ActiveCumulativeListUpdateRecievedEventHandler(object sender, ActiveCumulativeListUpdateRecievedEventArgs e);

    public delegate void RFIDCardVerifyEventHandler(object sender, RFIDCardVerifyEventArgs e);

    public class DeviceConnErrorEventArgs : EventArgs
    {
    }

    public class DeviceConnVerifyEventArgs : EventArgs
    {
        #region Properties

        public int AttState { get; set; }

        public string DoorID { get; set; }

        public int EnrollNumber { get; set; }

        public int EventType { get; set; }

        public string IdDevice { get; set; }

        public string IpAddressDevice { get; set; }

        public DateTime MovementDate { get; set; }

        public string NameDevice { get; set; }

        public int TnaEvent { get; set; }

        public int VerifyMethod { get; set; }

        public string WorkCode { get; set; }

        #endregion
    }

    public class CardVerifyKimaldiEventArgs : EventArgs
    {
        #region Properties

        public string AllCardInfo { get; set; }

        public long CardNumber { get; set; }

        public string CommonIdDevice { get; set; }

        public int DoorType { get; set; }

        public string IdDevice { get; set; }

        public string IpAddressDevice { get; set; }

        #endregion
    }

    public class CardVerifyKimaldiButtonClickEventArgs : EventArgs
    {
        #region Properties

        public string ButtonClicked { get; set; }

        public string IdDevice { get; set; }

        #endregion
    }

    public class KimaldiOnDigitalInputEventArgs : EventArgs
    {
        #region Properties

        public Hashtable DigitalInputs { get; set; }

        public string IdDevice { get; set; }

        #endregion
    }

    public class KimaldiOnKeyEventArgs : EventArgs
    {
        #region Properties

        public DeviceConnection.KimaldiKey Key { get; set; }

        #endregion
    }

    public class DoorStatusEventArgs : EventArgs
    {
        #region Properties

        public string IdDevice { get; set; }

        #endregion
    }

    public class InbioEventTriggerEventArgs : EventArgs
    {
        #region Properties

        public DateTime Date { get; set; }

        public string DeviceName { get; set; }

        public int DoorId { get; set; }

        public int EventType { get; set; }

        public string IdDevice { get; set; }

        public int InOutState { get; set; }

        public bool TriggerEvent { get; set; }

        public int VerifyMode { get; set; }

        #endregion
    }

    public class TagUHFReceived : EventArgs
    {
        #region Properties

        public string IdDevice { get; set; }

        public string TagNumber { get; set; }

        #endregion
    }

    public class UHFReaderSchedule : EventArgs
    {
        #region Properties

        public string IdDevice { get; set; }

        #endregion
    }

    public class LprPlateReceived : EventArgs
    {
        #region Properties

        public string DeviceName { get; set; }

        public string FileName { get; set; }

        public string IdDevice { get; set; }

        public string Ip { get; set; }

        public string Plate { get; set; }

        #endregion
    }

    public class CountPeopleReceived : EventArgs
    {
        #region Properties

        public string DeviceName { get; set; }

        public string IdDevice { get; set; }

        public string Ip { get; set; }

        public int NumberEntries { get; set; }

        public int NumberExits { get; set; }

        public string Str { get; set; }

        public int Type { get; set; }

        #endregion
    }

    public class ActiveTagReceivedEventArgs : EventArgs
    {
        #region Properties

        public string Number { get; set; }

        #endregion
    }

    public class ActiveTagCumulativeListReceivedEventArgs : EventArgs
    {
        #region Properties

        public Hashtable CumulativeList { get; set; }

        public string IdDevice { get; set; }

        #endregion
    }

    public class ActiveCumulativeListUpdateRecievedEventArgs : EventArgs
    {
        #region Properties

        public string IdDevice { get; set; }

        public Hashtable UpdateMemberscumulativeList { get; set; }

        #endregion
    }

    public class RFIDCardVerifyEventArgs : EventArgs
    {
        #region Properties

        public long CardNumber { get; set; }

        public int CustomID { get; set; }

        #endregion
    }
}
