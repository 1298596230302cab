// The build stages a preprocessor script or file mapping runs at.
public enum E_StageType
{
	ExecutePlayerScript,
	PackageBuilt,
	PackageExported
}
