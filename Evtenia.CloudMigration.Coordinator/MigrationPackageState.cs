namespace Evtenia.CloudMigration.Coordinator
{
   /// <summary>
   /// The state of the migration package.
   /// </summary>
   public enum MigrationPackageState
    {
      /// <summary>
      /// Unknown package state.
      /// </summary>
      Unknown,

      /// <summary>
      /// Package was successfully built.
      /// </summary>
      Updated,

      /// <summary>
      /// Problems with bootstrapper prevent creation of valid package.
      /// </summary>
      Invalid,

      /// <summary>
      /// Migration package deployment failed (after successful build)
      /// </summary>
      CidDeploymentFailed
   }
 
}
