namespace LanraVel.Client.Common.Resources {
    using System;
    
    
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ResStrings {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ResStrings() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LanraVel.Client.Common.Resources.ResStrings", typeof(ResStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à À propos.
        /// </summary>
        public static string About_Ttl {
            get {
                return ResourceManager.GetString("About_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Code d&apos;activation.
        /// </summary>
        public static string ActivationCode_Lbl {
            get {
                return ResourceManager.GetString("ActivationCode_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le code d&apos;activation est incorrect.
        /// </summary>
        public static string ActivationCodeInvalid_Msg {
            get {
                return ResourceManager.GetString("ActivationCodeInvalid_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ajouter horodatage sur la photo.
        /// </summary>
        public static string AddDatetimeStampToPhoto_Lbl {
            get {
                return ResourceManager.GetString("AddDatetimeStampToPhoto_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ajouter un lien.
        /// </summary>
        public static string AddLink_Btn {
            get {
                return ResourceManager.GetString("AddLink_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ajouter une note.
        /// </summary>
        public static string AddNote_Btn {
            get {
                return ResourceManager.GetString("AddNote_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ajouter une observation.
        /// </summary>
        public static string AddObservation_BtnBar {
            get {
                return ResourceManager.GetString("AddObservation_BtnBar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Données administratives.
        /// </summary>
        public static string AdministrativeData_Ttl {
            get {
                return ResourceManager.GetString("AdministrativeData_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une nouvelle version de l&apos;application est disponible, contenant des corrections et des ajouts importants.
        ///
        ///Veuillez visiter le magasin d&apos;applications mobiles de votre appareil pour faire la mise à jour..
        /// </summary>
        public static string AppUpdateRequired_Msg {
            get {
                return ResourceManager.GetString("AppUpdateRequired_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mise à jour de l&apos;application requise.
        /// </summary>
        public static string AppUpdateRequired_Ttl {
            get {
                return ResourceManager.GetString("AppUpdateRequired_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Retour.
        /// </summary>
        public static string Back_Btn {
            get {
                return ResourceManager.GetString("Back_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Bezugspunkt.
        /// </summary>
        public static string Bezugspunkt_Lbl {
            get {
                return ResourceManager.GetString("Bezugspunkt_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Placez le bezugspunkt.
        /// </summary>
        public static string BezugspunktPlacementHint_Lbl {
            get {
                return ResourceManager.GetString("BezugspunktPlacementHint_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Appeler.
        /// </summary>
        public static string CallLanneNo_Btn {
            get {
                return ResourceManager.GetString("CallLanneNo_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Annuler.
        /// </summary>
        public static string Cancel_Btn {
            get {
                return ResourceManager.GetString("Cancel_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vérifier les mises à jour.
        /// </summary>
        public static string CheckUpdates_Btn {
            get {
                return ResourceManager.GetString("CheckUpdates_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choisissez une action.
        /// </summary>
        public static string ChooseAction_DialTtl {
            get {
                return ResourceManager.GetString("ChooseAction_DialTtl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choisissez le type d&apos;observation à créer.
        /// </summary>
        public static string ChooseNewFormType_Ttl {
            get {
                return ResourceManager.GetString("ChooseNewFormType_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Définir comme type d&apos;observation actuel.
        /// </summary>
        public static string ChooseNewObservationType_Lbl {
            get {
                return ResourceManager.GetString("ChooseNewObservationType_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Effacer.
        /// </summary>
        public static string Clear_Btn {
            get {
                return ResourceManager.GetString("Clear_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Contenu copié.
        /// </summary>
        public static string Clipboard_Copied_Msg {
            get {
                return ResourceManager.GetString("Clipboard_Copied_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Rien à coller.
        /// </summary>
        public static string Clipboard_NothingToPaste_Msg {
            get {
                return ResourceManager.GetString("Clipboard_NothingToPaste_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Contenu collé.
        /// </summary>
        public static string Clipboard_Pasted_Msg {
            get {
                return ResourceManager.GetString("Clipboard_Pasted_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fermer.
        /// </summary>
        public static string Close_Btn {
            get {
                return ResourceManager.GetString("Close_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Bientôt disponible.
        /// </summary>
        public static string ComingSoon_Ttl {
            get {
                return ResourceManager.GetString("ComingSoon_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Problème de communication.
        /// </summary>
        public static string CommunicationProblem_Ttl {
            get {
                return ResourceManager.GetString("CommunicationProblem_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Configuration.
        /// </summary>
        public static string Configuration_Ttl {
            get {
                return ResourceManager.GetString("Configuration_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Confirmation de suppression.
        /// </summary>
        public static string ConfirmDelete_Ttl {
            get {
                return ResourceManager.GetString("ConfirmDelete_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Êtes-vous certain de supprimer ce bezugspunkt ?.
        /// </summary>
        public static string ConfirmDeleteBp_Msg {
            get {
                return ResourceManager.GetString("ConfirmDeleteBp_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Êtes-vous certain de supprimer cette photo ?.
        /// </summary>
        public static string ConfirmDeletePhoto_Msg {
            get {
                return ResourceManager.GetString("ConfirmDeletePhoto_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Êtes-vous certain de supprimer cette signature ?.
        /// </summary>
        public static string ConfirmDeleteSignature_Msg {
            get {
                return ResourceManager.GetString("ConfirmDeleteSignature_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Êtes-vous certain de supprimer cet enregistrement sonore ?.
        /// </summary>
        public static string ConfirmDeleteVoice_Msg {
            get {
                return ResourceManager.GetString("ConfirmDeleteVoice_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Êtes-vous certain de supprimer cette géométrie ?.
        /// </summary>
        public static string ConfirmDeleteWkt_Msg {
            get {
                return ResourceManager.GetString("ConfirmDeleteWkt_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Modifier les données de coordonnées.
        /// </summary>
        public static string ConfirmEditCoordinatesAction_Msg {
            get {
                return ResourceManager.GetString("ConfirmEditCoordinatesAction_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ouvrir l&apos;itinéraire ?.
        /// </summary>
        public static string ConfirmNavigateToAction_Msg {
            get {
                return ResourceManager.GetString("ConfirmNavigateToAction_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les coordonnées seront effacées et l&apos;objet sera détaché du réseau.
        ///
        ///Êtes-vous certain ?.
        /// </summary>
        public static string ConfirmRemoveCoordinates_Msg {
            get {
                return ResourceManager.GetString("ConfirmRemoveCoordinates_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L&apos;objet sera détaché de la conduite ou installation parente.
        ///
        ///Êtes-vous certain ?.
        /// </summary>
        public static string ConfirmRemoveParentRelation_Msg {
            get {
                return ResourceManager.GetString("ConfirmRemoveParentRelation_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Êtes-vous certain de remplacer le contenu ?.
        /// </summary>
        public static string ConfirmReplaceContent_Msg {
            get {
                return ResourceManager.GetString("ConfirmReplaceContent_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Remplacer le contenu existant ?.
        /// </summary>
        public static string ConfirmReplaceContent_Ttl {
            get {
                return ResourceManager.GetString("ConfirmReplaceContent_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Positionner l&apos;objet sur la carte ?.
        ///
        ///L&apos;emplacement actuel sera écrasé.
        /// </summary>
        public static string ConfirmShowOnMapAction_Msg {
            get {
                return ResourceManager.GetString("ConfirmShowOnMapAction_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Connecter.
        /// </summary>
        public static string Connect_Btn {
            get {
                return ResourceManager.GetString("Connect_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nous contacter.
        /// </summary>
        public static string ContactPage_Ttl {
            get {
                return ResourceManager.GetString("ContactPage_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nous contacter.
        /// </summary>
        public static string ContactUs_Btn {
            get {
                return ResourceManager.GetString("ContactUs_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Coordonnées.
        /// </summary>
        public static string Coordinates_Lbl {
            get {
                return ResourceManager.GetString("Coordinates_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Placez votre doigt sur la carte pour sélectionner l&apos;emplacement de l&apos;objet à enregistrer.
        /// </summary>
        public static string CoordinatesSelection_Msg {
            get {
                return ResourceManager.GetString("CoordinatesSelection_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sélectionner les coordonnées.
        /// </summary>
        public static string CoordinatesSelection_Ttl {
            get {
                return ResourceManager.GetString("CoordinatesSelection_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Échec d&apos;obtention de la position de GPS.
        /// </summary>
        public static string CoordinatesSelectionGpsFailed_Msg {
            get {
                return ResourceManager.GetString("CoordinatesSelectionGpsFailed_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Copier dans la galerie photo.
        /// </summary>
        public static string CopyPhotoToGallery_Lbl {
            get {
                return ResourceManager.GetString("CopyPhotoToGallery_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Créer.
        /// </summary>
        public static string Create_Btn {
            get {
                return ResourceManager.GetString("Create_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Date de création.
        /// </summary>
        public static string CreateDate_Lbl {
            get {
                return ResourceManager.GetString("CreateDate_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Créer un nouvel objet du type.
        /// </summary>
        public static string CreateNewObjectOfType_Msg {
            get {
                return ResourceManager.GetString("CreateNewObjectOfType_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Positionner.
        /// </summary>
        public static string CreationWizard_PlaceObject_Lbl {
            get {
                return ResourceManager.GetString("CreationWizard_PlaceObject_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sélection du formulaire.
        /// </summary>
        public static string CreationWizard_SelectForm_Lbl {
            get {
                return ResourceManager.GetString("CreationWizard_SelectForm_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchronisation des données réussie.
        /// </summary>
        public static string DataSyncSuccessful_Toast {
            get {
                return ResourceManager.GetString("DataSyncSuccessful_Toast", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Envoi des données compté rendu.
        /// </summary>
        public static string DataSyncTitle_Notif {
            get {
                return ResourceManager.GetString("DataSyncTitle_Notif", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supprimer.
        /// </summary>
        public static string Delete_Btn {
            get {
                return ResourceManager.GetString("Delete_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supprimer le formulaire.
        /// </summary>
        public static string DeleteForm_Ttl {
            get {
                return ResourceManager.GetString("DeleteForm_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Êtes-vous certain de supprimer l&apos;observation ?.
        /// </summary>
        public static string DeleteObservation_Msg {
            get {
                return ResourceManager.GetString("DeleteObservation_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Êtes-vous certain de supprimer le contenu de ce package ?
        ///
        ///Cette opération supprimera l&apos;ensemble des données, y compris les éventuels objets créés au sein de ce package.
        /// </summary>
        public static string DeletePackageData_Msg {
            get {
                return ResourceManager.GetString("DeletePackageData_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Détacher.
        /// </summary>
        public static string Detach_Btn {
            get {
                return ResourceManager.GetString("Detach_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Confirmez-vous la suppression du lien d&apos;enregistrement de votre smartphone pour le compte {0} ? Vous apprécierez les bénéfices de Selvedex WebClient si vous conservez votre smartphone..
        /// </summary>
        public static string DetachDevice_Msg {
            get {
                return ResourceManager.GetString("DetachDevice_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Identifiant d&apos;appareil.
        /// </summary>
        public static string DeviceIdentifier_Lbl {
            get {
                return ResourceManager.GetString("DeviceIdentifier_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Annuler les changements.
        /// </summary>
        public static string DiscardChanges {
            get {
                return ResourceManager.GetString("DiscardChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Afficher sur la carte.
        /// </summary>
        public static string DisplayOnMap_Btn {
            get {
                return ResourceManager.GetString("DisplayOnMap_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Télécharger.
        /// </summary>
        public static string Download_Btn {
            get {
                return ResourceManager.GetString("Download_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Téléchargement en échec.
        /// </summary>
        public static string DownloadingFailed {
            get {
                return ResourceManager.GetString("DownloadingFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Téléchargement des données.
        /// </summary>
        public static string DownloadingZipFile {
            get {
                return ResourceManager.GetString("DownloadingZipFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Télécharement du propre fond de carte.
        /// </summary>
        public static string DownloadYourOwnMaps_Lbl {
            get {
                return ResourceManager.GetString("DownloadYourOwnMaps_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Est.
        /// </summary>
        public static string East_Lbl {
            get {
                return ResourceManager.GetString("East_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Éditer.
        /// </summary>
        public static string Edit_Btn {
            get {
                return ResourceManager.GetString("Edit_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Courrier électronique.
        /// </summary>
        public static string Email_Lbl {
            get {
                return ResourceManager.GetString("Email_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Un adresse de courrier électronique est requise.
        /// </summary>
        public static string EmailRequired_Msg {
            get {
                return ResourceManager.GetString("EmailRequired_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L&apos;adresse de courrier électronique doit être du type machin@exemple.com.
        /// </summary>
        public static string EmailWrongFormat_Msg {
            get {
                return ResourceManager.GetString("EmailWrongFormat_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ajouter texte libre.
        /// </summary>
        public static string EnterFreeText_Lbl {
            get {
                return ResourceManager.GetString("EnterFreeText_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Environnement.
        /// </summary>
        public static string Environment_Ttl {
            get {
                return ResourceManager.GetString("Environment_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Production.
        /// </summary>
        public static string EnvironmentProd_Ttl {
            get {
                return ResourceManager.GetString("EnvironmentProd_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Entraînement.
        /// </summary>
        public static string EnvironmentTraining_Ttl {
            get {
                return ResourceManager.GetString("EnvironmentTraining_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur.
        /// </summary>
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Accès non autorisé !
        ///
        ///Veuillez régulariser votre situation avec votre responsable..
        /// </summary>
        public static string ExportCampaignNotAuthorized_Msg {
            get {
                return ResourceManager.GetString("ExportCampaignNotAuthorized_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Accès non autorisé.
        /// </summary>
        public static string ExportCampaignNotAuthorized_Ttl {
            get {
                return ResourceManager.GetString("ExportCampaignNotAuthorized_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Un premier export incremental est déjà en cours d&apos;exécution sur le serveur.
        ///
        ///Veuillez patienter quelques instants, le temps de la fin de ce premier export type incremental + refresh.
        /// </summary>
        public static string ExportCampaignServerInProgress_Msg {
            get {
                return ResourceManager.GetString("ExportCampaignServerInProgress_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Opération en cours.
        /// </summary>
        public static string ExportCampaignServerInProgress_Ttl {
            get {
                return ResourceManager.GetString("ExportCampaignServerInProgress_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Étendre.
        /// </summary>
        public static string Extend_Btn {
            get {
                return ResourceManager.GetString("Extend_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Version du formulaire.
        /// </summary>
        public static string FormVersion_Lbl {
            get {
                return ResourceManager.GetString("FormVersion_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Texte libre.
        /// </summary>
        public static string FreeText_Lbl {
            get {
                return ResourceManager.GetString("FreeText_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Position en cours.
        /// </summary>
        public static string GettingGpsLocation_Hud {
            get {
                return ResourceManager.GetString("GettingGpsLocation_Hud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Acquisition d&apos;une position GPS impossible !
        ///
        ///Vous êtes à l&apos;intérieur d&apos;un bâtiment ou n&apos;avez pas activé le GPS.
        ///
        ///Sortez dehors ou éteignez/allumez votre GPS.
        ///
        ///Veuillez faire un nouvel essai..
        /// </summary>
        public static string GpsSystemFailed_Msg {
            get {
                return ResourceManager.GetString("GpsSystemFailed_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Acquisition d&apos;une position GPS impossible.
        /// </summary>
        public static string GpsSystemFailed_Ttl {
            get {
                return ResourceManager.GetString("GpsSystemFailed_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Historique.
        /// </summary>
        public static string History_Btn {
            get {
                return ResourceManager.GetString("History_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Historique.
        /// </summary>
        public static string HistoryTitle_Ttl {
            get {
                return ResourceManager.GetString("HistoryTitle_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Serveur distant inaccessible.
        ///
        ///Veuillez vérifier votre connexion et/ou la santé du serveur distant..
        /// </summary>
        public static string HostNotReachable_Msg {
            get {
                return ResourceManager.GetString("HostNotReachable_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Importer.
        /// </summary>
        public static string Import_Btn {
            get {
                return ResourceManager.GetString("Import_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Téléchargement terminé.
        /// </summary>
        public static string ImportDone {
            get {
                return ResourceManager.GetString("ImportDone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nouvelle version.
        /// </summary>
        public static string ImportPackage_NewVersion {
            get {
                return ResourceManager.GetString("ImportPackage_NewVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Création des miniatures en cours.
        /// </summary>
        public static string ImportPackageStatus_BuildingMiniatures {
            get {
                return ResourceManager.GetString("ImportPackageStatus_BuildingMiniatures", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Échec lors de la création des miniatures.
        /// </summary>
        public static string ImportPackageStatus_BuildingMiniaturesFailed {
            get {
                return ResourceManager.GetString("ImportPackageStatus_BuildingMiniaturesFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Échec lors du téléchargement des données.
        /// </summary>
        public static string ImportPackageStatus_DownloadDataFailed {
            get {
                return ResourceManager.GetString("ImportPackageStatus_DownloadDataFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Téléchargement de l&apos;archive.
        /// </summary>
        public static string ImportPackageStatus_DownloadingData {
            get {
                return ResourceManager.GetString("ImportPackageStatus_DownloadingData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Téléchargement des photos et documents  en cours.
        /// </summary>
        public static string ImportPackageStatus_DownloadingMedia {
            get {
                return ResourceManager.GetString("ImportPackageStatus_DownloadingMedia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à  Échec lors du téléchargement des photos et documents.
        /// </summary>
        public static string ImportPackageStatus_DownloadMediaFailed {
            get {
                return ResourceManager.GetString("ImportPackageStatus_DownloadMediaFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Échec lors de l&apos;import des données.
        /// </summary>
        public static string ImportPackageStatus_ImportDataFailed {
            get {
                return ResourceManager.GetString("ImportPackageStatus_ImportDataFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Import en cours.
        /// </summary>
        public static string ImportPackageStatus_ImportingData {
            get {
                return ResourceManager.GetString("ImportPackageStatus_ImportingData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Échec lors de l&apos;éclatement de l&apos;archive.
        /// </summary>
        public static string ImportPackageStatus_UnzipMediaFailed {
            get {
                return ResourceManager.GetString("ImportPackageStatus_UnzipMediaFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Éclatement en cours.
        /// </summary>
        public static string ImportPackageStatus_UnzippingMedia {
            get {
                return ResourceManager.GetString("ImportPackageStatus_UnzippingMedia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L&apos;opération prends plus de temps que prévu…
        /// </summary>
        public static string ImportPackageStuck_Lbl {
            get {
                return ResourceManager.GetString("ImportPackageStuck_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Démarrage d&apos;un nouvel import.
        /// </summary>
        public static string ImportStarting {
            get {
                return ResourceManager.GetString("ImportStarting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} objets importés. {1} objets mis à jour. {2} objets supprimés. {3} objets déplacés..
        /// </summary>
        public static string ImportSummaryMsg {
            get {
                return ResourceManager.GetString("ImportSummaryMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synthèse d&apos;exécution.
        /// </summary>
        public static string ImportSummaryTitle {
            get {
                return ResourceManager.GetString("ImportSummaryTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Importer ses propres données.
        /// </summary>
        public static string ImportYourOwnObjects_Lbl {
            get {
                return ResourceManager.GetString("ImportYourOwnObjects_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Information.
        /// </summary>
        public static string Information_Ttl {
            get {
                return ResourceManager.GetString("Information_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Langue.
        /// </summary>
        public static string Language_Picker_Ttl {
            get {
                return ResourceManager.GetString("Language_Picker_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Langue.
        /// </summary>
        public static string Language_Ttl {
            get {
                return ResourceManager.GetString("Language_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Anglais.
        /// </summary>
        public static string LanguageEnglish {
            get {
                return ResourceManager.GetString("LanguageEnglish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Français.
        /// </summary>
        public static string LanguageFrench {
            get {
                return ResourceManager.GetString("LanguageFrench", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Allemand.
        /// </summary>
        public static string LanguageGerman {
            get {
                return ResourceManager.GetString("LanguageGerman", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Italien.
        /// </summary>
        public static string LanguageItalian {
            get {
                return ResourceManager.GetString("LanguageItalian", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Espagnol.
        /// </summary>
        public static string LanguageSpanish {
            get {
                return ResourceManager.GetString("LanguageSpanish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Date de dernière modification.
        /// </summary>
        public static string LastChangeDate_Lbl {
            get {
                return ResourceManager.GetString("LastChangeDate_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Date de dernière synchronisation.
        /// </summary>
        public static string LastSyncDate_Lbl {
            get {
                return ResourceManager.GetString("LastSyncDate_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Plus tard.
        /// </summary>
        public static string Later_Btn {
            get {
                return ResourceManager.GetString("Later_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Legal Informations.
        /// </summary>
        public static string LegalInformations {
            get {
                return ResourceManager.GetString("LegalInformations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ATTENTION ! Erreur lors de la demande d&apos;activation.
        ///{0}.
        /// </summary>
        public static string LicenceRequestAccessDeniedMsg {
            get {
                return ResourceManager.GetString("LicenceRequestAccessDeniedMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à ATTENTION ! Votre licence existant  sur cet appareil n&apos;a pu être changée.
        ///
        ///Veuillez vérifier qu&apos;il ne soit pas associé à un autre compte utilisateur !.
        /// </summary>
        public static string LicenceRequestMailSwitchNotAllowedMsg {
            get {
                return ResourceManager.GetString("LicenceRequestMailSwitchNotAllowedMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Il semble que vous utilisez un nouvel appareil qui n&apos;a pas été encore enregistré.
        ///
        ///Souhaitez-vous valider ces données pour envoyer une demande d&apos;activation ?.
        /// </summary>
        public static string LicenceRequestNewDeviceMsg {
            get {
                return ResourceManager.GetString("LicenceRequestNewDeviceMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nouvel appareil.
        /// </summary>
        public static string LicenceRequestNewDeviceTitle {
            get {
                return ResourceManager.GetString("LicenceRequestNewDeviceTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Votre demande d&apos;activation a été transmise sur {0} .
        ///
        ///Vous allez recevoir une notification par e-mail une fois confirmé..
        /// </summary>
        public static string LicenceRequestSentMsg {
            get {
                return ResourceManager.GetString("LicenceRequestSentMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Demande d&apos;activation envoyée.
        /// </summary>
        public static string LicenceRequestSentTitle {
            get {
                return ResourceManager.GetString("LicenceRequestSentTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Localisé.
        /// </summary>
        public static string Located_Lbl {
            get {
                return ResourceManager.GetString("Located_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mot de passe.
        /// </summary>
        public static string LoginPwd_Lbl {
            get {
                return ResourceManager.GetString("LoginPwd_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vous êtes actuellement authentifié..
        /// </summary>
        public static string LoginToIk_Authenticated_Msg {
            get {
                return ResourceManager.GetString("LoginToIk_Authenticated_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Login failed !.
        /// </summary>
        public static string LoginToIk_AuthFailed_Msg {
            get {
                return ResourceManager.GetString("LoginToIk_AuthFailed_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Authentification réussie !.
        /// </summary>
        public static string LoginToIk_AuthSuccessful_Msg {
            get {
                return ResourceManager.GetString("LoginToIk_AuthSuccessful_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Se connecter.
        /// </summary>
        public static string LoginToIk_Btn {
            get {
                return ResourceManager.GetString("LoginToIk_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Login and both the password are required!.
        /// </summary>
        public static string LoginToIk_Required_Msg {
            get {
                return ResourceManager.GetString("LoginToIk_Required_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à User login!.
        /// </summary>
        public static string LoginToIk_Required_Ttl {
            get {
                return ResourceManager.GetString("LoginToIk_Required_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Résultat.
        /// </summary>
        public static string LoginToIk_Result_Ttl {
            get {
                return ResourceManager.GetString("LoginToIk_Result_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Utilisateur.
        /// </summary>
        public static string LoginUsr_Lbl {
            get {
                return ResourceManager.GetString("LoginUsr_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Date d&apos;envoi.
        /// </summary>
        public static string MailingDate_Lbl {
            get {
                return ResourceManager.GetString("MailingDate_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Menu.
        /// </summary>
        public static string MainMenu_Ttl {
            get {
                return ResourceManager.GetString("MainMenu_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Compte.
        /// </summary>
        public static string MandantName_Ttl {
            get {
                return ResourceManager.GetString("MandantName_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Compte utilisateur.
        /// </summary>
        public static string Mandants_Lbl {
            get {
                return ResourceManager.GetString("Mandants_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Selvedex Webclient.
        /// </summary>
        public static string Map_Ttl {
            get {
                return ResourceManager.GetString("Map_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom affichage.
        /// </summary>
        public static string MapLabelDisplayName_Btn {
            get {
                return ResourceManager.GetString("MapLabelDisplayName_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à N° affichage.
        /// </summary>
        public static string MapLabelDisplayNumber_Btn {
            get {
                return ResourceManager.GetString("MapLabelDisplayNumber_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sélectionner une géométrie sur la carte.
        /// </summary>
        public static string MapLabelDisplayUserInstructions_Lbl {
            get {
                return ResourceManager.GetString("MapLabelDisplayUserInstructions_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Chargement des objets à proximité.
        /// </summary>
        public static string MapLoadingNearbyObjects_Lbl {
            get {
                return ResourceManager.GetString("MapLoadingNearbyObjects_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Documentation Réseau d&apos;Eclairage Public.
        /// </summary>
        public static string MapMaterials_Ttl {
            get {
                return ResourceManager.GetString("MapMaterials_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mesurer une distance.
        /// </summary>
        public static string MeasureDistance_Btn {
            get {
                return ResourceManager.GetString("MeasureDistance_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mesurer une aire.
        /// </summary>
        public static string MeasureSurface_Btn {
            get {
                return ResourceManager.GetString("MeasureSurface_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Message.
        /// </summary>
        public static string Message_Lbl {
            get {
                return ResourceManager.GetString("Message_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Votre message a bien été envoyé.
        ///
        ///Nous vous remercions pour votre message. Il a bien été envoyé à notre service technique.
        /// </summary>
        public static string MessageSent_Msg {
            get {
                return ResourceManager.GetString("MessageSent_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Message envoyé.
        /// </summary>
        public static string MessageSent_Ttl {
            get {
                return ResourceManager.GetString("MessageSent_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à mètre.
        /// </summary>
        public static string Meter_Lbl {
            get {
                return ResourceManager.GetString("Meter_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Plus.
        /// </summary>
        public static string More_BtnBar {
            get {
                return ResourceManager.GetString("More_BtnBar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Raison sociale.
        /// </summary>
        public static string NameCompany_Lbl {
            get {
                return ResourceManager.GetString("NameCompany_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une raison sociale est requise.
        /// </summary>
        public static string NameCompanyRequired_Msg {
            get {
                return ResourceManager.GetString("NameCompanyRequired_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Itinéraire.
        /// </summary>
        public static string NavigateTo_Btn {
            get {
                return ResourceManager.GetString("NavigateTo_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nouvel(s) compte(s).
        /// </summary>
        public static string NewMandants_Msg {
            get {
                return ResourceManager.GetString("NewMandants_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pour {0} objets, vous avez associé 1 nouvelle conduite ou installation parente..
        /// </summary>
        public static string NewObjectAssignment_Msg {
            get {
                return ResourceManager.GetString("NewObjectAssignment_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nouvelle conduite ou installation parente.
        /// </summary>
        public static string NewObjectAssignment_Ttl {
            get {
                return ResourceManager.GetString("NewObjectAssignment_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une nouvelle version du packet est disponible sur le serveur distant..
        /// </summary>
        public static string NewVersionAvailableOnServer {
            get {
                return ResourceManager.GetString("NewVersionAvailableOnServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cette version s&apos;appelle à partir du {0} remplace l&apos;allemand !.
        /// </summary>
        public static string NextVersionMain_Lbl {
            get {
                return ResourceManager.GetString("NextVersionMain_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Non.
        /// </summary>
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Bezugspunkt manquant !.
        /// </summary>
        public static string NoBpFound_Msg {
            get {
                return ResourceManager.GetString("NoBpFound_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Bevugspunkt requis.
        /// </summary>
        public static string NoBpFound_Ttl {
            get {
                return ResourceManager.GetString("NoBpFound_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aucun formulaire trouvé pour le type d&apos;objet sélectionné.
        /// </summary>
        public static string NoFormFound_Msg {
            get {
                return ResourceManager.GetString("NoFormFound_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aucun.
        /// </summary>
        public static string None_Lbl {
            get {
                return ResourceManager.GetString("None_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nord.
        /// </summary>
        public static string North_Lbl {
            get {
                return ResourceManager.GetString("North_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Note.
        /// </summary>
        public static string Note_Lbl {
            get {
                return ResourceManager.GetString("Note_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ouvrir l&apos;objet automatiquement à l&apos;ouverture de la notification ?.
        /// </summary>
        public static string NotificationOpenObject_Msg {
            get {
                return ResourceManager.GetString("NotificationOpenObject_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchronisation.
        /// </summary>
        public static string NotificationSync_Ttl {
            get {
                return ResourceManager.GetString("NotificationSync_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchronisation en cours des données..
        /// </summary>
        public static string NotificationSyncData_Msg {
            get {
                return ResourceManager.GetString("NotificationSyncData_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Téléchargement en cours.
        /// </summary>
        public static string NotificationSyncDownload_Msg {
            get {
                return ResourceManager.GetString("NotificationSyncDownload_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Transmission en cours.
        /// </summary>
        public static string NotificationSyncUpload_Msg {
            get {
                return ResourceManager.GetString("NotificationSyncUpload_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Non localisé.
        /// </summary>
        public static string NotYetLocated_Lbl {
            get {
                return ResourceManager.GetString("NotYetLocated_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Objets.
        /// </summary>
        public static string Objects_Ttl {
            get {
                return ResourceManager.GetString("Objects_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nombre d&apos;objets.
        /// </summary>
        public static string ObjectsCount_Lbl {
            get {
                return ResourceManager.GetString("ObjectsCount_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Envoi des objets.
        /// </summary>
        public static string ObjectSyncTitle_Notif {
            get {
                return ResourceManager.GetString("ObjectSyncTitle_Notif", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observation.
        /// </summary>
        public static string Observation {
            get {
                return ResourceManager.GetString("Observation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Transmission au serveur.
        /// </summary>
        public static string ObservationMailingDate_Lbl {
            get {
                return ResourceManager.GetString("ObservationMailingDate_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Observations.
        /// </summary>
        public static string Observations_Ttl {
            get {
                return ResourceManager.GetString("Observations_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur lors de l&apos;envoi de l&apos;observation !.
        /// </summary>
        public static string ObservationSentFailed_Msg {
            get {
                return ResourceManager.GetString("ObservationSentFailed_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L&apos;observation a bien été transmise.
        /// </summary>
        public static string ObservationSentMsg {
            get {
                return ResourceManager.GetString("ObservationSentMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Type d&apos;observation.
        /// </summary>
        public static string ObservationTypes_Lbl {
            get {
                return ResourceManager.GetString("ObservationTypes_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à (Vous êtes hors-ligne).
        /// </summary>
        public static string Offline_Msg {
            get {
                return ResourceManager.GetString("Offline_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Echec du téléchargement.
        /// </summary>
        public static string OfflineMaps_DownloadFailed_Lbl {
            get {
                return ResourceManager.GetString("OfflineMaps_DownloadFailed_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le téléchargement de votre fond a été effectué avec succès ! Vous avez à disposition {0} couches de cartes.
        /// </summary>
        public static string OfflineMaps_DownloadSucceeded_Lbl {
            get {
                return ResourceManager.GetString("OfflineMaps_DownloadSucceeded_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Tous les fichiers représentent  {0} Mb.
        /// </summary>
        public static string OfflineMaps_TotalSize_Lbl {
            get {
                return ResourceManager.GetString("OfflineMaps_TotalSize_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unzipping.
        /// </summary>
        public static string OfflineMaps_Unzipping {
            get {
                return ResourceManager.GetString("OfflineMaps_Unzipping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fonds de plans hors-ligne.
        /// </summary>
        public static string OfflineMapsPage_Ttl {
            get {
                return ResourceManager.GetString("OfflineMapsPage_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à OK.
        /// </summary>
        public static string Ok_Btn {
            get {
                return ResourceManager.GetString("Ok_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ouvrir.
        /// </summary>
        public static string Open_Btn {
            get {
                return ResourceManager.GetString("Open_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Layout Ouvert.
        /// </summary>
        public static string OpenObservation_BtnBar {
            get {
                return ResourceManager.GetString("OpenObservation_BtnBar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Opération effectuée avec succès.
        /// </summary>
        public static string OperationSuccessfull_Toast {
            get {
                return ResourceManager.GetString("OperationSuccessfull_Toast", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Optionnel.
        /// </summary>
        public static string Optional_Lbl {
            get {
                return ResourceManager.GetString("Optional_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vos propres fonds de plans.
        /// </summary>
        public static string OwnMaps_Ttl {
            get {
                return ResourceManager.GetString("OwnMaps_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le téléchargement de votre fond de plan &apos;{0}&apos; n&apos;a pas été mis à jour.
        /// </summary>
        public static string PackageUpToDate {
            get {
                return ResourceManager.GetString("PackageUpToDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Téléphone.
        /// </summary>
        public static string PhoneNumber_Lbl {
            get {
                return ResourceManager.GetString("PhoneNumber_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Caméra.
        /// </summary>
        public static string PhotoDialog_Ttl {
            get {
                return ResourceManager.GetString("PhotoDialog_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Légende photo.
        /// </summary>
        public static string PhotoNote_Ttl {
            get {
                return ResourceManager.GetString("PhotoNote_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Qualité photo.
        /// </summary>
        public static string PhotoQuality_Lbl {
            get {
                return ResourceManager.GetString("PhotoQuality_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Capture large (10 Mpix).
        /// </summary>
        public static string PhotoQualityLarge_Lbl {
            get {
                return ResourceManager.GetString("PhotoQualityLarge_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Capture normale (7 Mpix).
        /// </summary>
        public static string PhotoQualityNormal_Lbl {
            get {
                return ResourceManager.GetString("PhotoQualityNormal_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Capture petite (3 Mpix).
        /// </summary>
        public static string PhotoQualitySmall_Lbl {
            get {
                return ResourceManager.GetString("PhotoQualitySmall_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Conserver photo.
        /// </summary>
        public static string PhotoSave_Lbl {
            get {
                return ResourceManager.GetString("PhotoSave_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choisir une photo depuis la galerie.
        /// </summary>
        public static string PickFromGallery_DialBtn {
            get {
                return ResourceManager.GetString("PickFromGallery_DialBtn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pin.
        /// </summary>
        public static string Pin_Btn {
            get {
                return ResourceManager.GetString("Pin_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Lecture.
        /// </summary>
        public static string Play_Btn {
            get {
                return ResourceManager.GetString("Play_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Point.
        /// </summary>
        public static string Point_Btn {
            get {
                return ResourceManager.GetString("Point_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Polygone.
        /// </summary>
        public static string Polygon_Btn {
            get {
                return ResourceManager.GetString("Polygon_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Polyligne.
        /// </summary>
        public static string Polyline_Btn {
            get {
                return ResourceManager.GetString("Polyline_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Placez l&apos;extrémité mobile de l&apos;objet sur la carte..
        /// </summary>
        public static string PositionObjectPlacementHint_Msg {
            get {
                return ResourceManager.GetString("PositionObjectPlacementHint_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fond de plan prêt à l&apos;utilisation.
        /// </summary>
        public static string ReadyForDownload {
            get {
                return ResourceManager.GetString("ReadyForDownload", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Veuillez valider le formulaire fourni..
        /// </summary>
        public static string RegisterFormIncomplete_Ttl {
            get {
                return ResourceManager.GetString("RegisterFormIncomplete_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Enregistrement.
        /// </summary>
        public static string RegistrationPage_Ttl {
            get {
                return ResourceManager.GetString("RegistrationPage_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Obligatoire.
        /// </summary>
        public static string Required_Lbl {
            get {
                return ResourceManager.GetString("Required_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Réinitialiser.
        /// </summary>
        public static string Reset_Btn {
            get {
                return ResourceManager.GetString("Reset_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Effacer les données.
        /// </summary>
        public static string ResetData_Btn {
            get {
                return ResourceManager.GetString("ResetData_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supprimer les données  de ce fond de plans. Cette opération supprimera l&apos;ensemble des données associées au fond de plans de manière irrémédiable mais ne supprimera pas les éventuelles objets précédemment synchronisées..
        /// </summary>
        public static string ResetData_Msg {
            get {
                return ResourceManager.GetString("ResetData_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Réinitialiser le formulaire.
        /// </summary>
        public static string ResetForm_Btn {
            get {
                return ResourceManager.GetString("ResetForm_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les champs renseignés localement seront réinitialisés.
        /// </summary>
        public static string ResetForm_Msg {
            get {
                return ResourceManager.GetString("ResetForm_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Êtes-vous certain de réinitialiser le formulaire ?.
        /// </summary>
        public static string ResetFormConfirm_Msg {
            get {
                return ResourceManager.GetString("ResetFormConfirm_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom complet.
        /// </summary>
        public static string ResetFormUser_Btn {
            get {
                return ResourceManager.GetString("ResetFormUser_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Un nom complet est requis.
        /// </summary>
        public static string ResetFormUser_Msg {
            get {
                return ResourceManager.GetString("ResetFormUser_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Réinitialiser.
        /// </summary>
        public static string ResetSmartphoneData_Btn {
            get {
                return ResourceManager.GetString("ResetSmartphoneData_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Réessayer.
        /// </summary>
        public static string Retry_Btn {
            get {
                return ResourceManager.GetString("Retry_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Rôles.
        /// </summary>
        public static string Roles_Lbl {
            get {
                return ResourceManager.GetString("Roles_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sauvegarder.
        /// </summary>
        public static string Save_Btn {
            get {
                return ResourceManager.GetString("Save_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sauvegarde en cours.
        /// </summary>
        public static string SaveInProgress_Hud {
            get {
                return ResourceManager.GetString("SaveInProgress_Hud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sauvegarder.
        /// </summary>
        public static string SaveVoiceRecord_Btn {
            get {
                return ResourceManager.GetString("SaveVoiceRecord_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Échelle.
        /// </summary>
        public static string Scale_Lbl {
            get {
                return ResourceManager.GetString("Scale_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Recherche.
        /// </summary>
        public static string Search_Lbl {
            get {
                return ResourceManager.GetString("Search_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Envoyer.
        /// </summary>
        public static string Send_Btn {
            get {
                return ResourceManager.GetString("Send_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Envoyer message.
        /// </summary>
        public static string SendMessage_Btn {
            get {
                return ResourceManager.GetString("SendMessage_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Êtes-vous certain d&apos;envoyer l&apos;observation ?.
        /// </summary>
        public static string SendObservation_Msg {
            get {
                return ResourceManager.GetString("SendObservation_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Envoyer l&apos;observation.
        /// </summary>
        public static string SendObservation_Ttl {
            get {
                return ResourceManager.GetString("SendObservation_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L&apos;observation a déjà été envoyée. Souhaitez-vous l&apos;envoyer à nouveau ?.
        /// </summary>
        public static string SendObservationAgain_Msg {
            get {
                return ResourceManager.GetString("SendObservationAgain_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le formulaire doit être validé avant de pouvoir le transmettre!.
        /// </summary>
        public static string SendObservationIncomplete_Msg {
            get {
                return ResourceManager.GetString("SendObservationIncomplete_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Demander écran enregistrement.
        /// </summary>
        public static string SendRegisterRequest_Btn {
            get {
                return ResourceManager.GetString("SendRegisterRequest_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à dont au moins un objet a été supprimé suite à une synchronisation.
        /// </summary>
        public static string ServerDeletedSync_Toast {
            get {
                return ResourceManager.GetString("ServerDeletedSync_Toast", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchronisation en cours.
        ///
        ///Veuillez patienter…
        /// </summary>
        public static string ServerSync_Toast {
            get {
                return ResourceManager.GetString("ServerSync_Toast", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nombre d&apos;objets affichés sur la carte.
        /// </summary>
        public static string Settings_MapItemsCount_Lbl {
            get {
                return ResourceManager.GetString("Settings_MapItemsCount_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Qualité des photos.
        /// </summary>
        public static string Settings_Quality_Lbl {
            get {
                return ResourceManager.GetString("Settings_Quality_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Résolution des photos.
        /// </summary>
        public static string Settings_Resolution_Lbl {
            get {
                return ResourceManager.GetString("Settings_Resolution_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Configuration.
        /// </summary>
        public static string SettingsPage_Ttl {
            get {
                return ResourceManager.GetString("SettingsPage_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Signez ci-dessus.
        /// </summary>
        public static string SignAbove_Lbl {
            get {
                return ResourceManager.GetString("SignAbove_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Signature.
        /// </summary>
        public static string SignatureRecorder_Ttl {
            get {
                return ResourceManager.GetString("SignatureRecorder_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Votre smartphone n&apos;a pas été validé !.
        /// </summary>
        public static string SmartPhoneRegisteredMessage {
            get {
                return ResourceManager.GetString("SmartPhoneRegisteredMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à État.
        /// </summary>
        public static string State_Lbl {
            get {
                return ResourceManager.GetString("State_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Arrêt.
        /// </summary>
        public static string Stop_Btn {
            get {
                return ResourceManager.GetString("Stop_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mobilier urbain.
        /// </summary>
        public static string StreetFurnitures_Ttl {
            get {
                return ResourceManager.GetString("StreetFurnitures_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Connectez-vous avec un autre utilisateur.
        /// </summary>
        public static string SwitchAnotherUser_Msg {
            get {
                return ResourceManager.GetString("SwitchAnotherUser_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Utilisateur.
        /// </summary>
        public static string SwitchAnotherUser_Ttl {
            get {
                return ResourceManager.GetString("SwitchAnotherUser_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Attention ! Votre smartphone est enregistré dans une autre base de données que celle sélectionnée. Si vous poursuivez, l&apos;ensemble des données contenut dans l&apos;application sera effacé.
        ///
        ///Souhaitez-vous poursuivre ?.
        /// </summary>
        public static string SwitchEnvironment_Msg {
            get {
                return ResourceManager.GetString("SwitchEnvironment_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Changement d&apos;environnement.
        /// </summary>
        public static string SwitchEnvironment_Ttl {
            get {
                return ResourceManager.GetString("SwitchEnvironment_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Hybride.
        /// </summary>
        public static string SwitchHybride_Btn {
            get {
                return ResourceManager.GetString("SwitchHybride_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Plan.
        /// </summary>
        public static string SwitchPlan_Btn {
            get {
                return ResourceManager.GetString("SwitchPlan_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Relief.
        /// </summary>
        public static string SwitchRelief_Btn {
            get {
                return ResourceManager.GetString("SwitchRelief_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Satellite.
        /// </summary>
        public static string SwitchSatellite_Btn {
            get {
                return ResourceManager.GetString("SwitchSatellite_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchroniser.
        /// </summary>
        public static string Sync_Btn {
            get {
                return ResourceManager.GetString("Sync_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Tapez pour fermer.
        /// </summary>
        public static string TabToDismiss_Lbl {
            get {
                return ResourceManager.GetString("TabToDismiss_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Capturer depuis l&apos;appareil photo.
        /// </summary>
        public static string TakePhoto_DialBtn {
            get {
                return ResourceManager.GetString("TakePhoto_DialBtn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Capturer grande qualité depuis l&apos;appareil photo.
        /// </summary>
        public static string TakePhotoHighQuality_DialBtn {
            get {
                return ResourceManager.GetString("TakePhotoHighQuality_DialBtn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Éditer.
        /// </summary>
        public static string TapToEdit_Btn {
            get {
                return ResourceManager.GetString("TapToEdit_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sélectionner.
        /// </summary>
        public static string TapToSelect_Btn {
            get {
                return ResourceManager.GetString("TapToSelect_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Validation en deux étapes. Veuillez dont ouvrir votre boîte de courriel et confirmer votre compte..
        /// </summary>
        public static string TwoStepValidation_Msg {
            get {
                return ResourceManager.GetString("TwoStepValidation_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Annuler la dernière action.
        /// </summary>
        public static string Undo {
            get {
                return ResourceManager.GetString("Undo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à non documenté.
        /// </summary>
        public static string UnknownDt_Lbl {
            get {
                return ResourceManager.GetString("UnknownDt_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Échec lors de l&apos;éclatement de l&apos;archive!.
        /// </summary>
        public static string UnzippingFailed {
            get {
                return ResourceManager.GetString("UnzippingFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unzipping.
        /// </summary>
        public static string UnzippingPackageContent {
            get {
                return ResourceManager.GetString("UnzippingPackageContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mise à jour du formulaire.
        /// </summary>
        public static string UpdateFormInProgress_Hud {
            get {
                return ResourceManager.GetString("UpdateFormInProgress_Hud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vos fonds de plans locaux doivent être synchronisés de nouveau pour pouvoir recevoir les dernières données du serveur..
        /// </summary>
        public static string UpdateFormRequired_Msg {
            get {
                return ResourceManager.GetString("UpdateFormRequired_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mise à jour du formulaire requise.
        /// </summary>
        public static string UpdateFormRequired_Ttl {
            get {
                return ResourceManager.GetString("UpdateFormRequired_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mettre à jour.
        /// </summary>
        public static string UpdateInformations_Btn {
            get {
                return ResourceManager.GetString("UpdateInformations_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mise à jour.
        /// </summary>
        public static string UpdateNow_Btn {
            get {
                return ResourceManager.GetString("UpdateNow_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mettre à jour profil.
        /// </summary>
        public static string UpdateProfile_Btn {
            get {
                return ResourceManager.GetString("UpdateProfile_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Envoi des fichiers en cours.
        /// </summary>
        public static string UploadingFiles_Notif {
            get {
                return ResourceManager.GetString("UploadingFiles_Notif", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Actualisation en cours.
        /// </summary>
        public static string UploadInProgress_Hud {
            get {
                return ResourceManager.GetString("UploadInProgress_Hud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Votre fond de plans est a jour.
        /// </summary>
        public static string UpToDate_Hud {
            get {
                return ResourceManager.GetString("UpToDate_Hud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Formulaires utilisateurs.
        /// </summary>
        public static string UserFormsPage_Lbl {
            get {
                return ResourceManager.GetString("UserFormsPage_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Groupes utilisateurs.
        /// </summary>
        public static string UserGroups_Lbl {
            get {
                return ResourceManager.GetString("UserGroups_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aide.
        /// </summary>
        public static string UserGuidePage_Ttl {
            get {
                return ResourceManager.GetString("UserGuidePage_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Import de ses propres données.
        /// </summary>
        public static string UserImportFormsPage_Ttl {
            get {
                return ResourceManager.GetString("UserImportFormsPage_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Données utilisateur mise à jour.
        /// </summary>
        public static string UserInfosUpdated_Msg {
            get {
                return ResourceManager.GetString("UserInfosUpdated_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Informations utilisateur.
        /// </summary>
        public static string UserInfosUpdated_Ttl {
            get {
                return ResourceManager.GetString("UserInfosUpdated_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Utilisateur non enregistré.
        /// </summary>
        public static string UserNotRegistered {
            get {
                return ResourceManager.GetString("UserNotRegistered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Import de ses propres objets.
        /// </summary>
        public static string UserObjectsImportPage_Ttl {
            get {
                return ResourceManager.GetString("UserObjectsImportPage_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Profil.
        /// </summary>
        public static string UserProfil_Ttl {
            get {
                return ResourceManager.GetString("UserProfil_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Utilisateur enregistré.
        /// </summary>
        public static string UserRegistered {
            get {
                return ResourceManager.GetString("UserRegistered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Valider.
        /// </summary>
        public static string Validate_Btn {
            get {
                return ResourceManager.GetString("Validate_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Valider la localisation.
        /// </summary>
        public static string ValidateLocation_Btn {
            get {
                return ResourceManager.GetString("ValidateLocation_Btn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Voir annexes.
        /// </summary>
        public static string ViewAttached_BtnBar {
            get {
                return ResourceManager.GetString("ViewAttached_BtnBar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Enregistreur.
        /// </summary>
        public static string VoiceRecorder_Ttl {
            get {
                return ResourceManager.GetString("VoiceRecorder_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Attention.
        /// </summary>
        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Activer la localisation avec les nouvelles coordonnées de l&apos;objet ?.
        /// </summary>
        public static string Wizard_Awn_Confirmation_Msg {
            get {
                return ResourceManager.GetString("Wizard_Awn_Confirmation_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Positionner le point de départ.
        /// </summary>
        public static string Wizard_Awn_Confirmation_Ttl {
            get {
                return ResourceManager.GetString("Wizard_Awn_Confirmation_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Placez votre doigt sur la carte pour positionner le premier point.
        /// </summary>
        public static string Wizard_TapToPlaceFirstPoint_Lbl {
            get {
                return ResourceManager.GetString("Wizard_TapToPlaceFirstPoint_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Placez votre doigt sur la carte pour positionner un point supplémentaire.
        /// </summary>
        public static string Wizard_TapToPlaceFurtherPoints_Lbl {
            get {
                return ResourceManager.GetString("Wizard_TapToPlaceFurtherPoints_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Placez votre doigt sur la carte pour positionner le second point.
        /// </summary>
        public static string Wizard_TapToPlaceSecondPoint_Lbl {
            get {
                return ResourceManager.GetString("Wizard_TapToPlaceSecondPoint_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Forme géométrique.
        /// </summary>
        public static string WktEditor_Ttl {
            get {
                return ResourceManager.GetString("WktEditor_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Quitter la création d&apos;un nouvel objet ?.
        /// </summary>
        public static string WktEditorCancel_Creation_Ttl {
            get {
                return ResourceManager.GetString("WktEditorCancel_Creation_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Annuler les modifications ?.
        /// </summary>
        public static string WktEditorCancel_Discard_Ttl {
            get {
                return ResourceManager.GetString("WktEditorCancel_Discard_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Séléctionnez le type d&apos;objet qui vous intéresse.
        /// </summary>
        public static string WktEditorChangingMode_Msg {
            get {
                return ResourceManager.GetString("WktEditorChangingMode_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Changement de mode d&apos;édition.
        /// </summary>
        public static string WktEditorChangingMode_Ttl {
            get {
                return ResourceManager.GetString("WktEditorChangingMode_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sélectionner une forme géométrique sur la carte pour la supprimer.
        /// </summary>
        public static string WktEditorDeletingShape_Msg {
            get {
                return ResourceManager.GetString("WktEditorDeletingShape_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Suppression forme géométrique.
        /// </summary>
        public static string WktEditorDeletingShape_Ttl {
            get {
                return ResourceManager.GetString("WktEditorDeletingShape_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Statut de l&apos;intervention :.
        /// </summary>
        public static string WorkflowStatus_Lbl {
            get {
                return ResourceManager.GetString("WorkflowStatus_Lbl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le statut sélectionné requiert certaines informations complémentaires !.
        /// </summary>
        public static string WorkflowStepRequiredFailed_Msg {
            get {
                return ResourceManager.GetString("WorkflowStepRequiredFailed_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Donnée(s) manquante(s).
        /// </summary>
        public static string WorkflowStepRequiredFailed_Ttl {
            get {
                return ResourceManager.GetString("WorkflowStepRequiredFailed_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le statut sélectionné sera enregistré dans la tâche dès sa validation ! Attention, cette action ne peut pas être annulée..
        /// </summary>
        public static string WorkflowStepValidation_Msg {
            get {
                return ResourceManager.GetString("WorkflowStepValidation_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Validation du statut.
        /// </summary>
        public static string WorkflowStepValidation_Ttl {
            get {
                return ResourceManager.GetString("WorkflowStepValidation_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La valeur du champ Anzahl Kontrollen [Nombre de vérifications] n&apos;est pas de 1. Souhaitez-vous modifier cette valeur pour qu&apos;elle soit égale à 1?.
        /// </summary>
        public static string WorkflowWarningCountEmpty_Msg {
            get {
                return ResourceManager.GetString("WorkflowWarningCountEmpty_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Avertissement d&apos;anzahl.
        /// </summary>
        public static string WorkflowWarningCountEmpty_Ttl {
            get {
                return ResourceManager.GetString("WorkflowWarningCountEmpty_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Traitement en cours.
        /// </summary>
        public static string Working_Hud {
            get {
                return ResourceManager.GetString("Working_Hud", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Works.
        /// </summary>
        public static string Works_Ttl {
            get {
                return ResourceManager.GetString("Works_Ttl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Oui.
        /// </summary>
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
