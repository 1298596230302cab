namespace Audio
{
	// Runtime flags of the project settings (XmlApplicationSettings.GsRuntimeFlags, indexed by ordinal).
	public enum DebugFlags
	{
		/// <summary>
		/// The order matters: a flag's ordinal is its index in GsRuntimeFlags, so new flags go only
		/// at the end.
		/// </summary>
		AdTestMode,
		DevMode,
		pN,
		pj,
		ClearConfig,
		FileSystemTrackDataTransfer,
		NoFeatureMap,
		Platform
	}
}
