namespace Audio
{
	// Runtime flags of the project settings (XmlApplicationSettings.GsRuntimeFlags, indexed by ordinal).
	public enum DebugFlags
	{
		pQ,
		pK,
		pN,
		pj,
		ClearConfig,
		FileSystemTrackDataTransfer,
		NoFeatureMap,
		Platform
	}
}
