/*
 * Shows a wizard page listing Active Directory changes as a tree of path segments that the user
 * can check or uncheck, and passes the checked changes to the wizard for roll back. When the page
 * is entered, the tree is built from the wizard's change list: AddObjectNode places each change
 * under its path, and property nodes are added below it. Check state is kept in StateImageIndex,
 * where 0 is unchecked, 1 is partial and 2 is checked. Clicks and the space key change this state
 * downward through SetCheckState and upward through UpdateParentState. On leaving, CollectChanges
 * reads the state back into selectedChanges.
 */
using System;
using System.Windows.Forms;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;
using System.Collections;
using sessioninterfaces;

public sealed class ADChangesForm : BaseForm
{
	private Label labelTitle;
	private TreeView treeChanges;
	private Label labelSchedule;
	private Label labelDetails;
	private ImageList imageListStates;
	private Label labelOldCaption;
	private Label labelNewCaption;
	private Label labelOldValue;
	private Label labelNewValue;
	private ImageList imageListNodes;
	private Label labelHint;
	private Label labelNoSelection;
	private Button buttonDetails;
	private System.ComponentModel.IContainer components = null;
	/// <summary>
	/// Filled in on Entered from the dumper's ConvertName result plus a suffix. AddObjectNode
	/// matches it against each object path to choose which dotted domain name to use for rewriting
	/// the path.
	/// </summary>
	private string rootDomainDName = string.Empty;
	private string rootDomainCName = string.Empty;
	/// <summary>
	/// Gets the finished tree's nodes through RegisterNodes after every change is placed.
	/// GetLinkedNode asks it for the node paired with a property node.
	/// </summary>
	private ChangeTreeBuilder treeBuilder = new ChangeTreeBuilder();
	/// <summary>
	/// Cleared and refilled on every Leaving; its changes collection is used as an ArrayList.
	/// </summary>
	private EllaVanLib.DataBase.AD.ADChanges selectedChanges = new ADChanges();

	public ADChangesForm()
	{
		this.InitializeComponent();
	}
	protected override void Dispose( bool disposing )
	{
		// Components are disposed only on an explicit Dispose call with the container present; the
		// base class is always called.
		bool skip = !disposing || this.components == null;
		if( !skip )
		{
			this.components.Dispose();
		}
		base.Dispose( disposing );
	}
	/// <summary>
	/// Builds the controls and wires the handlers. The Entered handler sends an empty change list
	/// straight to Summary. Otherwise it clears the tree, adds a node per change plus one child per
	/// detail (Tag = details), and picks the object icon from the object type. It then sets the
	/// schedule text and registers the nodes. Any exception is shown, logged and added to the
	/// summary lines.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ADChangesForm ) );
		this.labelTitle = new Label();
		this.treeChanges = new TreeView();
		this.imageListNodes = new ImageList( this.components );
		this.imageListStates = new ImageList( this.components );
		this.labelSchedule = new Label();
		this.labelDetails = new Label();
		this.labelOldCaption = new Label();
		this.labelNewCaption = new Label();
		this.labelOldValue = new Label();
		this.labelNewValue = new Label();
		this.labelHint = new Label();
		this.labelNoSelection = new Label();
		this.buttonDetails = new Button();
		this.SuspendLayout();
		this.labelTitle.Font = new System.Drawing.Font( StringTable.GetString( 638457791 ) , 14f , System.Drawing.FontStyle.Regular , System.Drawing.GraphicsUnit.Point , 204 );
		this.labelTitle.Location = new System.Drawing.Point( 170 , 12 );
		this.labelTitle.Name = StringTable.GetString( 638456766 );
		this.labelTitle.Size = new System.Drawing.Size( 302 , 48 );
		this.labelTitle.TabIndex = 0;
		this.labelTitle.Text = StringTable.GetString( 638515127 );
		this.treeChanges.FullRowSelect = true;
		this.treeChanges.ImageIndex = 2;
		this.treeChanges.ImageList = this.imageListNodes;
		this.treeChanges.Location = new System.Drawing.Point( 174 , 86 );
		this.treeChanges.Name = StringTable.GetString( 638475023 );
		this.treeChanges.PathSeparator = StringTable.GetString( 638475039 );
		this.treeChanges.SelectedImageIndex = 2;
		this.treeChanges.Size = new System.Drawing.Size( 320 , 150 );
		this.treeChanges.StateImageList = this.imageListStates;
		this.treeChanges.TabIndex = 2;
		this.treeChanges.AfterSelect += new TreeViewEventHandler( ( object sender , TreeViewEventArgs e ) =>
		{
			string typeName;
			ADChangeElem elem;

			if( !( e.Node.Tag == null ) )
			{
				typeName = e.Node.Tag.GetType().Name;
				if( typeName == StringTable.GetString( 638469727 ) )
				{
					this.labelDetails.Text = StringTable.GetString( 638467745 );
					this.ShowDetails( true );
					if( ((EllaVanLib.DataBase.AD.ADChangeDetails)e.Node.Tag).bMulti )
					{
						this.labelOldCaption.Text = StringTable.GetString( 638469669 );
						this.labelNewCaption.Text = StringTable.GetString( 638469682 );
					}
					else
					{
						this.labelOldCaption.Text = StringTable.GetString( 638474268 );
						this.labelNewCaption.Text = StringTable.GetString( 638474735 );
					}
					if( ((EllaVanLib.DataBase.AD.ADChangeDetails)e.Node.Tag).bOldEmpty )
						this.labelOldValue.Text = StringTable.GetString( 638464327 );
					else
						this.labelOldValue.Text = EllaVanLib.AD_Utils.UnescapeString( ( (EllaVanLib.DataBase.AD.ADChangeDetails)e.Node.Tag ).strOldVal );

					if( ((EllaVanLib.DataBase.AD.ADChangeDetails)e.Node.Tag).bNewEmpty )
						this.labelNewValue.Text = StringTable.GetString( 638464327 );
					else
						this.labelNewValue.Text = EllaVanLib.AD_Utils.UnescapeString( ( (EllaVanLib.DataBase.AD.ADChangeDetails)e.Node.Tag ).strNewVal );

					if( ((EllaVanLib.DataBase.AD.ADChangeDetails)e.Node.Tag).bMulti )
					{
						if( string.IsNullOrEmpty( this.labelOldValue.Text ) )
							this.labelOldValue.Text = StringTable.GetString( 638464327 );
						if( string.IsNullOrEmpty( this.labelNewValue.Text ) )
							this.labelNewValue.Text = StringTable.GetString( 638464327 );
					}
				}
				else
				{
					if( StringTable.GetString( 638469657 ) == typeName )
					{
						this.ShowDetails( false );
						this.labelDetails.Visible = true;
						this.labelNoSelection.Visible = false;
						elem = (EllaVanLib.DataBase.AD.ADChangeElem)e.Node.Tag;
						if( ChangeType.Added == elem.ctChangeType )
						{
							this.labelDetails.Text = StringTable.GetString( 638470116 ) + MessageText.GetAddedObjectText();
						}
						else if( ChangeType.Deleted == elem.ctChangeType )
						{
							this.labelDetails.Text = StringTable.GetString( 638470116 ) + string.Format( MessageText.GetRemovedObjectFormat() , elem.strObjectType );
						}
						else if( ChangeType.Modified == elem.ctChangeType )
						{
							this.labelDetails.Text = StringTable.GetString( 638470116 ) + string.Format( MessageText.GetModifiedObjectFormat() , elem.strObjectType );
						}
						else
						{
							this.ShowDetails( false );
						}
					}
					else
					{
						this.ShowDetails( false );
					}
				}
			}
			else
			{
				this.ShowDetails( false );
			}
		} );
		this.treeChanges.KeyPress += new KeyPressEventHandler( ( object sender , KeyPressEventArgs e ) =>
		{
			if( e.KeyChar == (char)Keys.Space && this.treeChanges.SelectedNode != null )
			{
				if( this.treeChanges.SelectedNode.StateImageIndex >= 2 )
					this.treeChanges.SelectedNode.StateImageIndex = 0;
				else
					this.treeChanges.SelectedNode.StateImageIndex = 2;
				this.SetCheckState( this.treeChanges.SelectedNode, this.treeChanges.SelectedNode.StateImageIndex == 2 );
				this.UpdateParentState( this.treeChanges.SelectedNode );
				e.Handled = true;
			}
			else
			{
				e.Handled = false;
			}
		} );
		this.treeChanges.NodeMouseClick += new TreeNodeMouseClickEventHandler( this.OnNodeMouseClick );
		this.imageListNodes.ImageStream = ( (System.Windows.Forms.ImageListStreamer)( resources.GetObject( StringTable.GetString( 638475031 ) ) ) );
		this.imageListNodes.TransparentColor = System.Drawing.Color.Transparent;
		this.imageListNodes.Images.SetKeyName( 0 , StringTable.GetString( 638474489 ) );
		this.imageListNodes.Images.SetKeyName( 1 , StringTable.GetString( 638474440 ) );
		this.imageListNodes.Images.SetKeyName( 2 , StringTable.GetString( 638474458 ) );
		this.imageListNodes.Images.SetKeyName( 3 , StringTable.GetString( 638474400 ) );
		this.imageListNodes.Images.SetKeyName( 4 , StringTable.GetString( 638474381 ) );
		this.imageListNodes.Images.SetKeyName( 5 , StringTable.GetString( 638474397 ) );
		this.imageListNodes.Images.SetKeyName( 6 , StringTable.GetString( 638474348 ) );
		this.imageListNodes.Images.SetKeyName( 7 , StringTable.GetString( 638474337 ) );
		this.imageListStates.ImageStream = ( (System.Windows.Forms.ImageListStreamer)( resources.GetObject( StringTable.GetString( 638474355 ) ) ) );
		this.imageListStates.TransparentColor = System.Drawing.Color.Transparent;
		this.imageListStates.Images.SetKeyName( 0 , StringTable.GetString( 638474325 ) );
		this.imageListStates.Images.SetKeyName( 1 , StringTable.GetString( 638474273 ) );
		this.imageListStates.Images.SetKeyName( 2 , StringTable.GetString( 638474290 ) );
		this.labelSchedule.Location = new System.Drawing.Point( 171 , 45 );
		this.labelSchedule.Name = StringTable.GetString( 638456701 );
		this.labelSchedule.Size = new System.Drawing.Size( 323 , 38 );
		this.labelSchedule.TabIndex = 1;
		this.labelDetails.Location = new System.Drawing.Point( 171 , 246 );
		this.labelDetails.Name = StringTable.GetString( 638456060 );
		this.labelDetails.Size = new System.Drawing.Size( 273 , 46 );
		this.labelDetails.TabIndex = 7;
		this.labelDetails.Text = StringTable.GetString( 638467745 );
		this.labelOldCaption.AutoSize = true;
		this.labelOldCaption.Location = new System.Drawing.Point( 171 , 277 );
		this.labelOldCaption.Name = StringTable.GetString( 638466700 );
		this.labelOldCaption.Size = new System.Drawing.Size( 67 , 13 );
		this.labelOldCaption.TabIndex = 8;
		this.labelOldCaption.Text = StringTable.GetString( 638515089 );
		this.labelNewCaption.AutoSize = true;
		this.labelNewCaption.Location = new System.Drawing.Point( 171 , 262 );
		this.labelNewCaption.Name = StringTable.GetString( 638465163 );
		this.labelNewCaption.Size = new System.Drawing.Size( 73 , 13 );
		this.labelNewCaption.TabIndex = 10;
		this.labelNewCaption.Text = StringTable.GetString( 638474735 );
		this.labelOldValue.Location = new System.Drawing.Point( 259 , 277 );
		this.labelOldValue.Name = StringTable.GetString( 638474740 );
		this.labelOldValue.Size = new System.Drawing.Size( 142 , 15 );
		this.labelOldValue.TabIndex = 9;
		this.labelOldValue.Text = StringTable.GetString( 638474694 );
		this.labelNewValue.Location = new System.Drawing.Point( 259 , 262 );
		this.labelNewValue.Name = StringTable.GetString( 638474713 );
		this.labelNewValue.Size = new System.Drawing.Size( 142 , 15 );
		this.labelNewValue.TabIndex = 11;
		this.labelNewValue.Text = StringTable.GetString( 638474694 );
		this.labelHint.Location = new System.Drawing.Point( 171 , 292 );
		this.labelHint.Name = StringTable.GetString( 638456101 );
		this.labelHint.Size = new System.Drawing.Size( 323 , 18 );
		this.labelHint.TabIndex = 12;
		this.labelHint.Text = StringTable.GetString( 638515069 );
		this.labelNoSelection.Location = new System.Drawing.Point( 171 , 239 );
		this.labelNoSelection.Name = StringTable.GetString( 638464748 );
		this.labelNoSelection.Size = new System.Drawing.Size( 323 , 30 );
		this.labelNoSelection.TabIndex = 17;
		this.labelNoSelection.Text = StringTable.GetString( 638514985 );
		this.buttonDetails.Enabled = false;
		this.buttonDetails.Location = new System.Drawing.Point( 419 , 287 );
		this.buttonDetails.Name = StringTable.GetString( 638474507 );
		this.buttonDetails.Size = new System.Drawing.Size( 75 , 23 );
		this.buttonDetails.TabIndex = 18;
		this.buttonDetails.Text = StringTable.GetString( 638474522 );
		this.buttonDetails.UseVisualStyleBackColor = true;
		this.buttonDetails.Click += new EventHandler( ( object sender , EventArgs e ) =>
		{
			DetailsDialog dialog = new DetailsDialog( this.labelOldCaption.Text , this.labelNewCaption.Text , this.labelOldValue.Text , this.labelNewValue.Text );
			dialog.Location = new System.Drawing.Point( 0 , 0 );
			dialog.ShowDialog( this );
			dialog.Dispose();
		} );
		this.AutoScaleDimensions = new System.Drawing.SizeF( 6f , 13f );

		this.Controls.Add( this.buttonDetails );
		this.Controls.Add( this.labelNoSelection );
		this.Controls.Add( this.labelHint );
		this.Controls.Add( this.labelNewValue );
		this.Controls.Add( this.labelOldValue );
		this.Controls.Add( this.labelNewCaption );
		this.Controls.Add( this.labelOldCaption );
		this.Controls.Add( this.labelDetails );
		this.Controls.Add( this.labelSchedule );
		this.Controls.Add( this.treeChanges );
		this.Controls.Add( this.labelTitle );
		this.Name = StringTable.GetString( 638469864 );
		this.Size = new System.Drawing.Size( 497 , 314 );
		this.Entering += new NotificationHandler( ( object sender , MessageCancelEventArgs e ) =>
		{
			this.SetButtons( ButtonFlags.None );

			//wizard should move to the previous screen (source and domain)
			e.Cancel = true;
			this.GetWizard().NavigateToTarget( NavigationTarget.SourceAndDomain );
		} );
		this.Leaving += new NotificationHandler( this.OnNextLink );
		this.Entered += new System.ComponentModel.CancelEventHandler( ( object sender , System.ComponentModel.CancelEventArgs e ) =>
		{
			try
			{
				System.Diagnostics.Trace.TraceInformation( StringTable.GetString( 638514349 ) );
				string domainName = this.GetWizard().GetTaskInfo().strDomainName;//Get current domain name
				ADDUMPLib.IADDumper dumper = ADCRLib.ADSnapshot.CreateADDumper();
				dumper.ConvertName( EllaVanLib.ADChangeSecure.GetRootDomainDName( domainName ) , out this.rootDomainDName ); //get root domain DName
				this.rootDomainDName = this.rootDomainDName + StringTable.GetString( 638514311 );

				this.rootDomainCName = EllaVanLib.ADChangeSecure.GetRootDomainCName( domainName );

				bool hasChanges = !( this.GetWizard().GetChangeList().Count == 0 ); //array with changes is not empty

				if( !hasChanges )
				{
					this.GetWizard().SetHasChanges( true );

					if( this.GetWizard().GetSummaryLines().Count != 0 )
						this.GetWizard().GetSummaryLines().Clear();
					this.GetWizard().GetSummaryLines().Add( AppInfo.GetObjectUnavailableText() );
					this.GetWizard().ApplyButtonFlags( ButtonFlags.None );
					this.GetWizard().NavigateToTarget( NavigationTarget.Summary );
					return;
				}
				if( this.treeChanges.Nodes.Count != 0 )
				{
					this.treeChanges.Nodes.Clear();
				}
				this.labelDetails.Visible = false;
				this.labelOldCaption.Visible = false;
				this.labelNewCaption.Visible = false;
				this.labelNewValue.Visible = false;
				this.labelOldValue.Visible = false;

				foreach( ADChangeElem change in this.GetWizard().GetChangeList() )
				{
					System.Windows.Forms.TreeNode objectNode = this.AddObjectNode( change );
					if( change.arrDetails.Count > 0 )
					{
						objectNode.Nodes.Clear();
						foreach( ADChangeDetails details in change.arrDetails )
						{
							System.Windows.Forms.TreeNode propertyNode = objectNode.Nodes.Add( details.strPropName );
							propertyNode.StateImageIndex = 0;
							propertyNode.ImageIndex = 5;
							propertyNode.SelectedImageIndex = 5;
							propertyNode.Tag = details;
						}
					}
					if( change.strObjectType == StringTable.GetString( 638464307 ) )
					{
						objectNode.ImageIndex = 0;
						objectNode.SelectedImageIndex = 0;
					}
					else if( change.strObjectType == StringTable.GetString( 638459309 ) )
					{
						objectNode.ImageIndex = 4;
						objectNode.SelectedImageIndex = 4;
					}
					else if( change.strObjectType == StringTable.GetString( 638459332 ) )
					{
						objectNode.ImageIndex = 6;
						objectNode.SelectedImageIndex = 6;
					}
					else
					{
						objectNode.ImageIndex = 1;
						objectNode.SelectedImageIndex = 1;
					}
					objectNode.StateImageIndex = 0;
					objectNode.Tag = change;
				}
				ExpandSingleChildren( this.treeChanges.Nodes );
				this.labelSchedule.Text = string.Format( AppInfo.GetScheduleFormat() , Shared_Methods.GetDateTimeStringRegional( this.GetWizard().GetFromTime().ToLocalTime() ) ,
					( this.GetWizard().GetIsUpToNow() ) ? StringTable.GetString( 638469738 ) :
					( ( this.GetWizard().GetIsToSnapshotMissing() ) ? StringTable.GetString( 638469756 ) :
						Shared_Methods.GetDateTimeStringRegional( this.GetWizard().GetToTime().ToLocalTime() ) ) );
				this.treeBuilder.RegisterNodes( this.treeChanges.Nodes );
				if( WizardForm.skipConfirmation )
				{
					this.SetButtons( ButtonFlags.NextCancel );
				}
				else
				{
					this.SetButtons( ButtonFlags.BackNextCancel );
				}
			}
			catch( Exception ex )
			{
				System.Diagnostics.Trace.TraceError( ex.Message );
				MessageBox.Show( ex.Message , MessageText.GetErrorCaption() , MessageBoxButtons.OK , MessageBoxIcon.Error );

				this.GetWizard().GetSummaryLines().Add( ex.Message );
				this.GetWizard().ApplyButtonFlags( ButtonFlags.None );
				this.GetWizard().NavigateToTarget( NavigationTarget.Summary );
			}
		} );
		this.ResumeLayout( false );
		this.PerformLayout();

	}
	/// <summary>
	/// Builds the caption from the object type and an action word chosen by change type. It
	/// rewrites the path's domain part, then walks the path segments, reusing or creating nodes,
	/// and returns the node for the last segment.
	/// </summary>
	private TreeNode AddObjectNode( ADChangeElem change )
	{
		string action = string.Empty;
		string objectPath = change.strObjectPath;
		switch( change.ctChangeType )
		{
			case ChangeType.Deleted:
				{
					action = StringTable.GetString( 638467690 );
					break;
				}
			case ChangeType.Added:
				{
					action = StringTable.GetString( 638469876 );
					break;
				}
			case ChangeType.Modified:
				{
					action = StringTable.GetString( 638467732 );
					break;
				}
			default:
				{
					action = StringTable.GetString( 638469835 ) ;
					break;
				}
		}
		string[] parts = new string[5];
		parts[0] = StringTable.GetString( 638469849 );
		parts[1] = change.strObjectType;
		parts[2] = StringTable.GetString( 638462548 );
		parts[3] = action;
		parts[4] = StringTable.GetString( 638459136 );
		string text = string.Concat( parts );
		TreeNodeCollection nodes = this.treeChanges.Nodes;
		TreeNode newNode = null;
		TreeNode foundNode = null;
		TreeNode lastNode = null;
		// This is a literal, case-insensitive search. A match means the path is under the root
		// domain, so the root's dotted name is used instead of the task's domain name.
		System.Text.RegularExpressions.Match rootMatch = System.Text.RegularExpressions.Regex.Match( objectPath , System.Text.RegularExpressions.Regex.Escape( this.rootDomainDName ) , System.Text.RegularExpressions.RegexOptions.IgnoreCase );
		string[] domainParts;
		if( !rootMatch.Success )
		{
			domainParts = this.GetWizard().GetTaskInfo().strDomainName.Split( new char[]
			{
				'.'
			} );
		}
		else
		{
			domainParts = this.rootDomainCName.Split( new char[]
			{
				'.'
			} );
		}
		string strTemp = string.Empty;
		// Walks the parts in reverse with a separator before each one. For parts [a, b, c] it
		// yields sep+c+sep+b+sep+a, which is the fragment then replaced by the dotted name.
		for( int index = domainParts.Length - 1 ; index >= 0 ; index-- )
		{
			strTemp = strTemp + StringTable.GetString( 638457612 ) + domainParts[index];
		}
		// In the non-root case an ordinal Replace runs first, followed by a case-insensitive pass
		// for any differing-case occurrence still left.
		if( !rootMatch.Success )
		{
			objectPath = objectPath.Replace( strTemp , this.GetWizard().GetTaskInfo().strDomainName );
			if( System.Text.RegularExpressions.Regex.Match( objectPath , System.Text.RegularExpressions.Regex.Escape( strTemp ) , System.Text.RegularExpressions.RegexOptions.IgnoreCase ).Success )
			{
				objectPath = System.Text.RegularExpressions.Regex.Replace( objectPath , System.Text.RegularExpressions.Regex.Escape( strTemp ) , this.GetWizard().GetTaskInfo().strDomainName , System.Text.RegularExpressions.RegexOptions.IgnoreCase );
			}
		}
		else
			objectPath = System.Text.RegularExpressions.Regex.Replace( objectPath , System.Text.RegularExpressions.Regex.Escape( strTemp ) , this.rootDomainCName , System.Text.RegularExpressions.RegexOptions.IgnoreCase );

		// Segments are unescaped before use, so the node keys and texts hold display forms.
		string[] arrA = objectPath.Split( '\\' );
		for( int i = 0; i < arrA.Length; i++ )
			arrA[i] = EllaVanLib.AD_Utils.UnescapeString( arrA[i] ); //Unescape the path, to properly display it

		for( int i = 0; i < arrA.Length; i++ )
		{
			// Only the current level is searched, by node Name. Add(key, text) set that Name to
			// the bare segment, so a node stays findable even after caption text is appended.
			TreeNode[] arrB = nodes.Find( arrA[i] , false );
			// Zero matches or more than one both lead to creating a new node.
			if( arrB.Length == 1 )
			{
				foundNode = arrB[0];
				if( foundNode.Parent == null )
				{
					foundNode.ImageIndex = 7;
					foundNode.SelectedImageIndex = 7;
				}
			}
			else
				foundNode = null;

			if( foundNode != null )
			{
				nodes = foundNode.Nodes;
				lastNode = foundNode;
			}
			else
			{
				// Only the final segment gets the action caption. Intermediate nodes are
				// containers with a null Tag, shown with image 7 at the top level and image 2
				// below it.
				if( ( i == arrA.Length - 1 ) )
				{
					lastNode = newNode = nodes.Add( arrA[i] , arrA[i] + text );
				}
				else
				{
					lastNode = newNode = nodes.Add( arrA[i] , arrA[i] );
				}
				if( newNode.Parent == null )
				{
					newNode.ImageIndex = 7;
					newNode.SelectedImageIndex = 7;
				}
				else
				{
					newNode.ImageIndex = 2;
					newNode.SelectedImageIndex = 2;
				}
				newNode.StateImageIndex = 0;
				newNode.Tag = null;
				nodes = newNode.Nodes;
			}
		}
		// If every segment already existed, the returned node is a reused one, and the caller then
		// replaces its Tag with this change.
		return lastNode;
	}
	/// <summary>
	/// Keeps expanding while a level has exactly one node. For a single root with a single child,
	/// both are expanded; the walk stops at the first level holding two or more nodes, or at an
	/// empty one.
	/// </summary>
	private void ExpandSingleChildren( System.Windows.Forms.TreeNodeCollection nodes )
	{
		bool skip = !( nodes.Count == 1 );
		if( !skip )
		{
			nodes[ 0 ].Expand();
			this.ExpandSingleChildren( nodes[ 0 ].Nodes );
		}
	}
	/// <summary>
	/// The no-selection label always shows the opposite of the detail controls, and the Details
	/// button is enabled only while the details are visible.
	/// </summary>
	private void ShowDetails( bool visible )
	{
		this.labelDetails.Visible = visible;
		this.labelOldCaption.Visible = visible;
		this.labelNewCaption.Visible = visible;
		this.labelOldValue.Visible = visible;
		this.labelNewValue.Visible = visible;
		this.labelNoSelection.Visible = !visible;
		this.buttonDetails.Enabled = visible;
	}
	/// <summary>
	/// At the top level, an object node counts only if its state is above 0. Its arrDetails are
	/// rebuilt from the checked property children. It is added only when fully checked (2), and an
	/// Added object is added only if it has at least one checked detail.
	/// </summary>
	private void CollectChanges( TreeView tree , ADChangeElem parent )
	{
		foreach( TreeNode node in tree.Nodes )
		{
			bool notDetails = node.Tag == null || node.Tag.GetType() != typeof( EllaVanLib.DataBase.AD.ADChangeDetails );
			if( !notDetails )
			{
				bool skip = node.StateImageIndex != 2 || parent == null;
				if( !skip )
				{
					ADChangeDetails details = (ADChangeDetails)node.Tag;
					parent.arrDetails.Add( details );
				}
			}
			else
			{
				bool notElem = node.Tag == null || node.Tag.GetType() != typeof( EllaVanLib.DataBase.AD.ADChangeElem );
				if( !notElem )
				{
					if( node.StateImageIndex > 0 )
					{
						ADChangeElem elem = (ADChangeElem)node.Tag;
						elem.arrDetails.Clear();
						CollectChildChanges( node , elem );
						if( elem.ctChangeType != ChangeType.Added || elem.arrDetails.Count != 0 ) //do not add changes for container that has been added
						{
							if( node.StateImageIndex == 2 )
							{
								//Add Changes
								( (ArrayList)( this.selectedChanges.changes ) ).Add( elem );
							}
						}
					}
				}
				else
					CollectChildChanges( node , null );
			}
		}
	}
	/// <summary>
	/// Recurses into a nested object before testing it, so its own details are rebuilt first.
	/// Unlike the top level, a partial (1) state is enough to add it here.
	/// </summary>
	private void CollectChildChanges( TreeNode parentNode , ADChangeElem parent )
	{
		foreach( TreeNode node in parentNode.Nodes )
		{
			bool notDetails = node.Tag == null || node.Tag.GetType() != typeof( ADChangeDetails );
			if( !notDetails )
			{
				bool skip = node.StateImageIndex != 2 || parent == null;
				if( !skip )
				{
					ADChangeDetails details = (ADChangeDetails)node.Tag;
					parent.arrDetails.Add( details );
				}
			}
			else
			{
				bool notElem = node.Tag == null || node.Tag.GetType() != typeof( ADChangeElem );
				if( !notElem )
				{
					ADChangeElem elem = (ADChangeElem)node.Tag;
					elem.arrDetails.Clear();

					CollectChildChanges( node , elem );
					if( node.StateImageIndex > 0 )
					{
						if( elem.ctChangeType != ChangeType.Added || elem.arrDetails.Count != 0 )
						{
							if( node.StateImageIndex > 0 )
							{
								//Add Changes
								( (ArrayList)( this.selectedChanges.changes ) ).Add( elem );
							}
						}
					}
				}
				else
					CollectChildChanges( node , null );
			}
		}
	}
	/// <summary>
	/// Order matters here: the list is cleared, refilled from the tree, passed to
	/// MarkDeletedProperties, and only then handed to the wizard.
	/// </summary>
	private void OnNextLink( object sender , MessageCancelEventArgs e )
	{
		this.SetButtons( ButtonFlags.None );
		((ArrayList)(this.selectedChanges.changes)).Clear();
		this.CollectChanges( this.treeChanges , null );
		ADChangeProcessor.MarkDeletedProperties( this.selectedChanges );
		this.GetWizard().SetChangesToRollBack( this.selectedChanges.changes );
	}
	/// <summary>
	/// Pushes the state to every descendant. For a property node, the linked node is set to match
	/// and its ancestors are recomputed.
	/// </summary>
	private void SetCheckState( TreeNode node , bool isChecked )
	{
		if( node != null )
		{
			node.StateImageIndex = ( ( isChecked ) ? 2 : 0 );
			foreach( TreeNode child in node.Nodes )
			{
				this.SetCheckState( child , isChecked );
			}
			TreeNode linked = this.GetLinkedNode( node );
			if( linked != null )
			{
				linked.StateImageIndex = ( ( isChecked ) ? 2 : 0 );
				this.UpdateParentState( linked );
			}
		}
	}
	/// <summary>
	/// Recomputes states up to the root. With three children: all checked gives 2, all unchecked
	/// gives 0, and any mix gives 1. A partial child counts as neither, so it always makes its
	/// parent partial.
	/// </summary>
	private void UpdateParentState( TreeNode node )
	{
		if( node.Parent != null )
		{
			int checkedCount = 0;
			int uncheckedCount = 0;
			foreach( TreeNode sibling in node.Parent.Nodes )
			{
				if( sibling.StateImageIndex == 0 )
					uncheckedCount++;
				else if( sibling.StateImageIndex == 2 )
					checkedCount++;
			}
			if( checkedCount == node.Parent.Nodes.Count )
				node.Parent.StateImageIndex = 2;
			else
			{
				if( uncheckedCount == node.Parent.Nodes.Count )
					node.Parent.StateImageIndex = 0;
				else
					node.Parent.StateImageIndex = 1;
			}
			this.UpdateParentState( node.Parent );
		}
	}
	private void OnNodeMouseClick( object sender , TreeNodeMouseClickEventArgs e )
	{
		System.Drawing.Rectangle bounds = e.Node.Bounds;
		if( e.Button == MouseButtons.Left )
		{
			if( e.Clicks == 1 )
			{
				// Only a single left click inside the 16-pixel band 16 to 32 pixels left of the
				// node's bounds toggles the node.
				if( e.X > bounds.Left - 32 && e.X < bounds.Left - 16 )
				{
					this.ToggleNode( e.Node );
				}
			}
		}
	}
	/// <summary>
	/// A state of 0 or 1 becomes 2, and 2 becomes 0. For an object node whose change is Deleted,
	/// the ancestors are not recomputed.
	/// </summary>
	private void ToggleNode( TreeNode node )
	{
		if( node != null )
		{
			if( node.StateImageIndex >= 2 )
				node.StateImageIndex = 0;
			else
				node.StateImageIndex = 2;
			this.SetCheckState( node , node.StateImageIndex == 2 );
			if( node.Tag != null && node.Tag.GetType() == typeof( ADChangeElem ) )
			{
				ADChangeElem elem = (ADChangeElem)node.Tag;
				if( elem.ctChangeType != ChangeType.Deleted )
				{
					this.UpdateParentState( node );
				}
			}
			else
			{
				this.UpdateParentState( node );
			}
		}
	}
	/// <summary>
	/// Non-property nodes have no linked node.
	/// </summary>
	private TreeNode GetLinkedNode( TreeNode node )
	{
		bool notDetails = node.Tag == null || node.Tag.GetType() != typeof( ADChangeDetails );
		TreeNode linked;
		if( notDetails )
		{
			linked = null;
		}
		else
		{
			linked = this.treeBuilder.FindLinkedNode( node );
		}
		return linked;
	}
}
