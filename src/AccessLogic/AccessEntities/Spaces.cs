using System;
using System.Data;
using DataLayer;

namespace AccessLogic.AccessEntities
{
    public class Spaces
    {
        private DataLayerAccess _dataLayer;

        #region Constructor

        public Spaces(DataLayerAccess dataLayer)
        {
            _dataLayer = dataLayer;
        }

        #endregion

        #region Methods

        /// <summary>
        /// As reservas do dia nos espaços do equipamento, com o número do visitante e o horário da reserva.
        /// </summary>
        public DataTable GetReservesByDeviceAndDate(DateTime date, string idDevice)
        {
            return _dataLayer.GetDataTable(@"SELECT r.*, v.visitorNumber AS number FROM Reserves r
                JOIN SpacesDevices s ON s.idSpaces = r.idSpaces JOIN Visitors v ON v.idVisitors = r.idVisitors
                WHERE s.idDevices = @p0 AND r.reserveDate = @p1", idDevice, date.Date);
        }

        /// <summary>
        /// As reservas do dia do visitante nos espaços do equipamento.
        /// </summary>
        public DataTable GetReservesByVisitorAndDateAndDevice(string idVisitor, DateTime date, string idDevice)
        {
            return _dataLayer.GetDataTable(@"SELECT r.* FROM Reserves r JOIN SpacesDevices s ON s.idSpaces = r.idSpaces
                WHERE r.idVisitors = @p0 AND s.idDevices = @p1 AND r.reserveDate = @p2", idVisitor, idDevice, date.Date);
        }

        #endregion
    }
}
