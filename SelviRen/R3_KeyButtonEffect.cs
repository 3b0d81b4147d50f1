namespace SelviRen
{
    /// <summary>
    /// キー単位のエフェクト (ROM のキーエフェクト/アクション表の 1 バイト)。
    /// Right..Line are the six effect slots, 0 to 5, and index the effect table as
    /// X1_IllumiEffectType does; Custom is a single colour and Off0 is off, as
    /// X1_IllumiIdleEffect.SingleColor and OFF.
    /// </summary>
    public enum R3_KeyButtonEffect
    {
        Right = 0x00,
        Left = 0x01,
        Up = 0x02,
        Down = 0x03,
        Fade = 0x04,
        Line = 0x05,
        Custom = 0xFE,
        Off0 = 0xFF,
    }
}
