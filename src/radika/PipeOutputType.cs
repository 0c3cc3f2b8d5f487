namespace radika
{
    /// <summary>
    /// パイプへ書き出すデータの形式。PipeDialog のコンボボックスの項目と同じ順序。
    /// </summary>
    public enum PipeOutputType
    {
        AAC_ADTS,
        FLV,
        PCM_RAW,
        WAVE_SampleSizeZero,
        WAVE_SampleSizeMax,
    }
}
