#region Windows Performance Functions

namespace Cal.CalIO
{
    #region DX12 HDR

    /// <summary>
    /// Status codes for sending Dolby Vision metadata over HDMI; OK comes first, so it equals zero.
    /// </summary>
    internal enum dv_status
    {
        DV_MOHTX_OK,
        DV_MOHTX_UNINITIALIZE,
        DV_MOHTX_INVALID_CONTEXT_HANDLE,
        DV_MOHTX_MD_PACKET_BUF_ALLOC_FAIL,
        DV_MOHTX_METADATA_SZ_TOO_LARGE,
        DV_MOHTX_UNKNOWN_ERR
    }

    /// <summary>
    /// The field layout is fixed, so keep the field order when changing this struct.
    /// </summary>
    internal struct dv_md_over_hdmi_tx_conf_t
    {
        // Common parameters
        public ushort packet_repeat;   // HDMI packet to be repeated in every frame
        /// <summary>
        /// Image size of the frames that carry the metadata.
        /// </summary>
        public ushort image_width;
        public ushort image_height;
        public ushort bitdepth;        // 8, 10, 12 bits per each R, G, B color component values
    }

    #endregion

    /// <summary>
    /// Plain 3D vector for plane math.
    /// </summary>
    struct planeV
    {
        public double X, Y, Z;
    }


}
#endregion
