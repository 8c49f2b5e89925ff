namespace CADLibKernel.ObjectUpdate {
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ObjectUpdateServiceSoap", Namespace="http://vendor.example/")]
    public partial class ObjectUpdateService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private Authentication authenticationValueField;
        
        private System.Threading.SendOrPostCallback IncreaseObjectVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback LoadChildrenOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFileCategoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateFileCategoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectRootParentOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectParentOperationCompleted;
        
        private System.Threading.SendOrPostCallback IsHaveEnouthEditingObjectPermissionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTagByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTagsByKindOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTagObjectsByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTagObjectsByKindOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateObjectDocumentOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetParamsByCategoriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModelRepresentationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback AddExpertiseItemOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateExpertiseItemOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetExpertiseItemsOperationCompleted;
        
        private System.Threading.SendOrPostCallback LoadChildIdsHierarchyOperationCompleted;
        
        private System.Threading.SendOrPostCallback LoadRecursiveChildGuidsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectIdInHierarchyOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadObjectFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateDbTableFromKeyValueMapJSONOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModelHasLowDetailMeshOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetModelExtentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback Count3DShapesSizeOperationCompleted;
        
        private System.Threading.SendOrPostCallback SelectShapesExOperationCompleted;
        
        private System.Threading.SendOrPostCallback SelectMeshesExOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObject3DShapesInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetSingleObject3DShapesInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetGraphicsByIdsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObject3DShapesInfoByIdsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetGraphicsByObjectsIdsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObject3DShapesInfoByParentIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObject3DShapesInfoByPageOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjects3DOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetGraphicsCountOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetMeshesIdsByParentIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback Get3DGraphicsOperationCompleted;
        
        private System.Threading.SendOrPostCallback Get3DGraphicsWithPtOperationCompleted;
        
        private System.Threading.SendOrPostCallback Get3DGraphicsArrayOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPersonsListOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetChatMessagesOperationCompleted;
        
        private System.Threading.SendOrPostCallback AppendChatMessageOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCurrentUserIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPersonsInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdatePersonInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateDatabaseSnapshotOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFileServerAddressOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDocumentCachedFileIdsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLibraryDbmsTypeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectHierarchyChildrenOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFolderHierarchyOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectHierarchyFilterOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectHierarchyFilterAllOperationCompleted;
        
        private System.Threading.SendOrPostCallback AddObjectRelationTypeOperationCompleted;
        
        private System.Threading.SendOrPostCallback LinkObjectsOperationCompleted;
        
        private System.Threading.SendOrPostCallback LinkObjectsByUidOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoveObjectLinksOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoveObjectLinksByUidOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLinkedObjectsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLinkedObjectsByUidOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLandsByParentObjectByPageOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLandsIdsByGroupOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLandDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLandArrayDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectsListCountOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectsCountOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFilesCountOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFilesInfoByTypeAndCategoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTagsByObjectsIdsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDataByTagIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectStatusOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteObjectOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectFilesMSOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectFilesDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback DownloadDefaultParametersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetIconByObjectCategoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectsInfoByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadObjectFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback RenameFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetParamDefsXmlOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetParamDefsOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateObjectCategoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectCategoriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectCategoriesIdsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectCategoryNameByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectCategoryCaptionByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLibraryObjectInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLibraryObjectInfosOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLibUIDsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLibraryObjectsInfoByCategoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectsParametersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetParamValueVariantsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCategoriesListOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetParamDefNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetIconsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFileCategoriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFileCategoriesIdsOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadParamDefsOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadObjectCategoriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadFileCategoriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadIconsOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadObjectExOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFileUnpackedOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFileByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectFilesJSONOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectFilesExJSONOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFileDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFileData2OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectRelationTypeByNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDocumentObjectsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectSystemPropertiesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPreviewFileNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFolderFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFileFoldersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectXPGOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetObjectStructureOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateElementFromXmlOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateGraphicObjectFromXPGOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateObjectFromXPGOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteObjectsOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetParentObjectOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetObjectCategoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback CopyFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetServiceVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFoldersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetClassifierParametersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectsByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectsByParametersValueOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectsForExpertiseOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectsByParametersAndCategoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectsByParametersAndCategoryByParentIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectsByPageOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectsTableOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectHierarchyOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetObjectParentJSONOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectUsersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectIdByUidOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectUidByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFileIdByUidOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectStringByIDOperationCompleted;
        
        private System.Threading.SendOrPostCallback QueryObjectsOperationCompleted;
        
        private System.Threading.SendOrPostCallback FindObjectsOperationCompleted;
        
        private System.Threading.SendOrPostCallback FindObjectsSimpleOperationCompleted;
        
        private System.Threading.SendOrPostCallback FindObjectsSimpleWithCountOperationCompleted;
        
        private System.Threading.SendOrPostCallback FindObjectsPageOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetConnectionInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectParametersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectParametersAnyUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectParameterValueOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetParameterValuesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectParameterValueByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectParameterValueAnyUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetParamCategoriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetObjectParameterOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectsIdByParametersValueOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectsUidByParametersValueOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetObjectParameterByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetObjectCommentByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetObjectNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFileParametersOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetPreviewOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectFileNCOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectMSOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectsMSOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectMSByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetParamDefIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectsIdByCategoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObjectsIdByNameAndParentOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetObject2OperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadObjectOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public ObjectUpdateService() {
            this.Url = global::CADLibKernel.Properties.Settings.Default.CADLibKernel_ObjectUpdateService_ObjectUpdateService;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public Authentication AuthenticationValue {
            get {
                return this.authenticationValueField;
            }
            set {
                this.authenticationValueField = value;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event LoadChildIdsHierarchyCompletedEventHandler LoadChildIdsHierarchyCompleted;
        
        public event LoadRecursiveChildGuidsCompletedEventHandler LoadRecursiveChildGuidsCompleted;
        
        public event GetObjectIdInHierarchyCompletedEventHandler GetObjectIdInHierarchyCompleted;
        
        public event UploadObjectFileCompletedEventHandler UploadObjectFileCompleted;
        
        public event UpdateDbTableFromKeyValueMapJSONCompletedEventHandler UpdateDbTableFromKeyValueMapJSONCompleted;
        
        public event GetModelHasLowDetailMeshCompletedEventHandler GetModelHasLowDetailMeshCompleted;
        
        public event GetModelExtentsCompletedEventHandler GetModelExtentsCompleted;
        
        public event Count3DShapesSizeCompletedEventHandler Count3DShapesSizeCompleted;
        
        public event SelectShapesExCompletedEventHandler SelectShapesExCompleted;
        
        public event SelectMeshesExCompletedEventHandler SelectMeshesExCompleted;
        
        public event GetObject3DShapesInfoCompletedEventHandler GetObject3DShapesInfoCompleted;
        
        public event GetSingleObject3DShapesInfoCompletedEventHandler GetSingleObject3DShapesInfoCompleted;
        
        public event GetGraphicsByIdsCompletedEventHandler GetGraphicsByIdsCompleted;
        
        public event GetObject3DShapesInfoByIdsCompletedEventHandler GetObject3DShapesInfoByIdsCompleted;
        
        public event GetGraphicsByObjectsIdsCompletedEventHandler GetGraphicsByObjectsIdsCompleted;
        
        public event GetObject3DShapesInfoByParentIdCompletedEventHandler GetObject3DShapesInfoByParentIdCompleted;
        
        public event GetObject3DShapesInfoByPageCompletedEventHandler GetObject3DShapesInfoByPageCompleted;
        
        public event UploadParamDefsCompletedEventHandler UploadParamDefsCompleted;
        
        public event UploadObjectCategoriesCompletedEventHandler UploadObjectCategoriesCompleted;
        
        public event UploadFileCategoriesCompletedEventHandler UploadFileCategoriesCompleted;
        
        public event UploadIconsCompletedEventHandler UploadIconsCompleted;
        
        public event UploadObjectExCompletedEventHandler UploadObjectExCompleted;
        
        public event GetFileData2CompletedEventHandler GetFileData2Completed;
        
        public event GetFolderFilesCompletedEventHandler GetFolderFilesCompleted;
        
        public event GetFileFoldersCompletedEventHandler GetFileFoldersCompleted;
        
        public event GetFoldersCompletedEventHandler GetFoldersCompleted;
        
        public event GetObjectsCompletedEventHandler GetObjectsCompleted;
        
        public event QueryObjectsCompletedEventHandler QueryObjectsCompleted;
        
        public event FindObjectsCompletedEventHandler FindObjectsCompleted;
    }
}
