namespace ElveRel.TokenCommon
{
    /// <summary>
    /// Информация, описывающая текущее устройство подключения
    /// </summary>
    public class DeviceInfo
    {
        // Идентификатор слота устройства
        private uint nSlotID;

        // Имя, возвращаемое драйвером устройства
        private string strDeviceName;

        // Тип устройства носителя закрытого ключа
        private TokenMediaType typeDeviceType;

        /// <summary>
        /// Идентификатор слота устройства
        /// </summary>
        public uint SlotID
        {
            // The slot is unsigned here, while the signer data keeps a signed slot with -1 as its
            // unset value, so converting between them needs care.
            get { return nSlotID; }
            set { nSlotID = value; }
        }

        /// <summary>
        /// Имя, возвращаемое драйвером устройства
        /// </summary>
        public string DeviceName
        {
            get { return strDeviceName; }
            set { strDeviceName = value; }
        }

        /// <summary>
        /// Тип устройства носителя закрытого ключа
        /// </summary>
        public TokenMediaType DeviceType
        {
            get { return typeDeviceType; }
            set { typeDeviceType = value; }
        }

        /// <summary>
        /// Слот устройства (по сути, строковый вариант идентификатора)
        /// </summary>
        public string SlotName
        {
            // Joins the slot number and driver name with one space, e.g. slot 2 with name "Reader"
            // gives "2 Reader"; a null name gives "2 " with a trailing space.
            get { return string.Format("{0} {1}", nSlotID, strDeviceName); }
        }
    }
}
