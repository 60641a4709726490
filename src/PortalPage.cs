/*
 * Builds one SQL script that publishes business form pages to the portal as module rows and,
 * optionally, as menu items. The public entry points turn forms into ModuleInfo objects, keeping
 * only pages marked for publishing. The script is then built in order from a shared header, one
 * formatted template block per module, and a closing step. The header declares the variables and
 * picks the menu of the first frame. The blocks rely on those variables and on @menu_item_id
 * carrying over from block to block, so they must follow the header in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALRELIO.Runtime.Metadata;
using VALRELIO.Runtime.Metadata.Model.BizForm;

namespace VALRELIO.Portal.StudioAddin
{
    public class PortalPage
    {
        private string scriptHead = @"/****** 发布到门户 ******/
--声明门户页面主键ID 
DECLARE @MODULE_MAX_ID NUMBER(19,0),
@MODULE_ID NUMBER(10),
@MODULE_NAME VARCHAR(255),
@CATEGORY_ID  NUMBER(19,0),
@PARENT_CATEGORY_ID NUMBER(19,0),
@bizform_fullcode varchar(1024),
@temp_fullcode varchar(1024),
@parent_full_code varchar(1024),
@menu_item_order_no number(10,0),
@menu_item_id number(10,0),
@menu_item_pid number(10,0),
@menu_item_code varchar(1024),
@menu_item_full_code varchar(1024),
@bizform_level number(10,0),
@full_name varchar(255),
@temp_level number(10,0),
@menu_item_name varchar(255),
@rows_count number(10,0),
@menu_id number(10,0),
@frame_id number(10,0),
@split_char_index number(10,0);


--为Frame表中第一个门户同步菜单，即默认门户
select top 1 @frame_id=F_ID from t_ptl_frame;
select @menu_id=F_MENU from T_PTL_FRAME where F_ID=@frame_id;
";
        /// <summary>
        /// Runs once after all modules, marking each item of the target menu that has no children
        /// as a leaf.
        /// </summary>
        private string scriptEnd = @"
--没有菜单项的菜单目录F_IS_LEAF值设置为1
update T_PTL_MENU_ITEM set F_IS_LEAF=1 where F_Menu=@menu_id and F_ID not in (select distinct F_PID from T_PTL_MENU_ITEM where F_Menu=@menu_id);
/*
--更新门户页面序列表
SELECT @MODULE_MAX_ID=ISNULL(MAX(F_MODULE_ID), 0) FROM T_PTL_MODULE;
UPDATE VALRELIO_SEQUENCE SET VALUE = @MODULE_MAX_ID+1 WHERE NAME = 'VALRELIO.Portal.T_PTL_MODULE';
*/
";
        private string moduleSqlStr1 = @"
--业务表单全名称
set @bizform_fullcode='{11}';
-------发布页面及菜单项---------
SELECT @CATEGORY_ID = F_ID, @PARENT_CATEGORY_ID=F_PID  FROM T_MODULE_TREE WHERE F_FULL_CODE=@bizform_fullcode; 
SELECT @rows_count = count(*) FROM T_PTL_MODULE  WHERE F_MODULE_CODE = '{0}';
IF (@rows_count > 0) THEN
    SELECT @MODULE_ID = F_MODULE_ID  FROM T_PTL_MODULE  WHERE F_MODULE_CODE = '{0}';
    UPDATE T_PTL_MODULE  SET F_MODULE_NAME = N'{1}',F_LINK_URL = N'{2}',F_BIZ_FULLCODE = N'{11}',F_CATEGORY_ID=@CATEGORY_ID,F_DESCRIPTION = N'{7}',F_Permission_Control={12} WHERE F_MODULE_ID = @MODULE_ID;
ELSE
    SELECT @MODULE_MAX_ID=ISNULL(MAX(F_MODULE_ID), {13}) FROM T_PTL_MODULE where F_MODULE_ID >= {13};
    IF {14}=-1 or @MODULE_MAX_ID<{14} THEN    
        -------发布页面---------
        SET @MODULE_ID = @MODULE_MAX_ID + 1;
        SET @MODULE_NAME = N'{1}';
        INSERT INTO T_PTL_MODULE(F_MODULE_ID,F_CATEGORY_ID,F_MODULE_CODE,F_MODULE_NAME,F_LINK_URL,F_MODULE_TYPE,F_ORDER_NO,F_ENABLED,F_DELETED,F_DESCRIPTION ,F_IS_CUSTOM ,F_CREATE_DATE,F_CREATE_USER_ID,F_BIZ_FULLCODE,F_Permission_Control) 
        VALUES (@MODULE_ID,@CATEGORY_ID, N'{0}',@MODULE_NAME,N'{2}',{3},{4},{5},{6},N'{7}',{8},{9},{10},@bizform_fullcode,{12}); 
        --select @menu_item_id=isnull(MAX(F_ID),0) from T_PTL_MENU_ITEM;
         {15}--代替上面select语句
";

        private string moduleSqlStr2 = @"
        -----------根据模块树补齐菜单目录-------------
        select @bizform_level=F_Level,@full_name=F_FULL_NAME from T_MODULE_TREE where F_FULL_CODE=@bizform_fullcode;
        set @temp_level=1;

        set @split_char_index = 0;
        while(@temp_level<@bizform_level) loop
            --当前@temp_level对应的模块树节点的FullCode
            set @split_char_index = charindex('.', @bizform_fullcode, @split_char_index+1);
            set @temp_fullcode   = left(@bizform_fullcode, @split_char_index-1);
            SELECT @menu_item_code=concat(F_Code,'$',to_char(@menu_id)) , @menu_item_name=F_Name, @menu_item_order_no=F_Order_No  FROM T_MODULE_TREE WHERE F_FULL_CODE=@temp_fullcode; 
            /*
	        if(CHARINDEX('.',@full_name) > 0) then
		        set @menu_item_name = left(@full_name,CHARINDEX('.',@full_name)-1);
		        set @full_name = right(@full_name,len(@full_name)-CHARINDEX('.',@full_name));
	        else
		        set @menu_item_name=@full_name;
	        end;
	        */
            --查找当前@temp_level下是否有同名的菜单目录
	        select @rows_count=count(*) from T_PTL_MENU_ITEM where F_MENU=@menu_id and F_NAME=@menu_item_name and F_Level=@temp_level;
	
	        if @rows_count=0 then
		        set @menu_item_id=@menu_item_id+1;
		        if(@temp_level=1) then
			        set @parent_full_code=to_char(@menu_item_id);
			        set @menu_item_pid=0;
		        end;
                set @menu_item_full_code = concat(replace(@temp_fullcode, '.', concat('$',to_char(@menu_id),'.') ),'$',to_char(@menu_id)) ;
		        insert into T_PTL_MENU_ITEM(F_ID,F_PID,F_CODE,F_FULL_CODE,F_NAME,F_IS_LEAF,F_ISCATEGORY,F_LEVEL,F_MENU,F_ORDER_NO)
			        values(@menu_item_id, @menu_item_pid, @menu_item_code, @menu_item_full_code, @menu_item_name, 0,1,@temp_level,@menu_id, @menu_item_order_no);
		
		        set @menu_item_pid=@menu_item_id;
                set @parent_full_code = @menu_item_full_code;
	        else
		        select top 1 @menu_item_pid=F_ID, @parent_full_code=F_FULL_CODE from T_PTL_MENU_ITEM where F_MENU=@menu_id and F_NAME=@menu_item_name and F_Level=@temp_level;
	        end;
	
	        set @temp_level = @temp_level+1;
        end;

        -------------创建菜单项-------------
        set @menu_item_id=@menu_item_id+1;
        --set @menu_item_pid=0;
        --select top 1 @menu_item_pid=F_ID from T_PTL_MENU_ITEM where F_Menu=@menu_id and F_Name in (select F_Name from T_MODULE_TREE WHERE F_ID=@PARENT_CATEGORY_ID);
        --if(@menu_item_pid<>0) then --找到对应的菜单目录
        select @rows_count=count(*) from T_PTL_MENU_ITEM where F_Menu=@menu_id and F_Level=@temp_level and F_Module=@MODULE_ID;
        if (@rows_count=0) then
            insert into T_PTL_MENU_ITEM(F_ID,F_PID,F_CODE,F_FULL_CODE,F_NAME,F_IS_LEAF,F_ISCATEGORY,F_LEVEL,F_Module,F_MENU)
            select @menu_item_id, @menu_item_pid, to_char(@menu_item_id), concat(@parent_full_code,'.',to_char(@menu_item_id)),@MODULE_NAME,1,0,@temp_level, @MODULE_ID, @menu_id;
        end;
        --end;
    END;
END;

";
        /// <summary>
        /// 获取脚本，页面门户菜单使用
        /// </summary>
        /// <param name="bizForms"></param>
        /// <returns></returns>
        public string GetPublishGsql(IBizFormInfo[] bizForms, bool pubMenu = true)
        {
            // Publish mode: IDs grow from the current table maxima with no upper bound (maxID -1),
            // and nothing is deleted first.
            return this.GetGsql(bizForms, 0, -1, false, pubMenu);
        }
        /// <summary>
        /// 获取脚本，非页面门户菜单使用
        /// </summary>
        /// <param name="bizForms"></param>
        /// <param name="minID"></param>
        /// <param name="maxID"></param>
        /// <returns></returns>
        public string GetInitGsql(IBizFormInfo[] bizForms, int minID, int maxID, bool pubMenu = true)
        {
            // Init mode: deletes module and menu item rows in the given ID range, then regenerates
            // them numbering from minID; new modules stop being inserted once the highest ID in
            // the range reaches maxID.
            return this.GetGsql(bizForms, minID, maxID, true, pubMenu);
        }

        /// <summary>
        /// An empty forms array, or forms with no published pages, still yields the header followed
        /// directly by scriptEnd.
        /// </summary>
        private string GetGsql(IBizFormInfo[] bizForms, int minID, int maxID, bool initData, bool pubMenu )
        {
            IList<ModuleInfo> lst = ConvertToModuleInfo(bizForms);
            StringBuilder gsql = new StringBuilder();
            gsql.AppendLine(scriptHead);
            if (initData)
            {
                // Menu items are deleted from f_id > minID while modules are deleted from >=
                // minID, because menu numbering starts at minID and is incremented before each
                // insert.
                gsql.AppendLine(string.Format(@"delete from t_ptl_menu_item where F_Menu=@menu_id and f_id>{0} and f_id<={1};",minID,maxID));
                gsql.AppendLine(string.Format(@"delete from t_ptl_module where F_Module_ID>={0} and F_Module_ID<={1};", minID, maxID));
                // Seeds the counter once for the whole script, so in init mode menu item IDs run
                // minID+1, minID+2 and so on across all modules.
                gsql.Append(@"set @menu_item_id=" + minID + @";");
            }
            foreach (var item in lst)
            {
                // Fixed values for the template's type, order, enabled, deleted, custom and
                // creator placeholders; the creation date in the SQL comes from the now() argument
                // in GetModuleGsql.
                item.ModuleId = 0;
                item.ModuleType = 1;
                item.OrderNo = 0;
                item.Enabled = true;
                item.CreateUser = 0;
                item.CreateDate = DateTime.Now;
                item.IsCustom = false;
                item.Deleted = false;
                if (initData)
                {
                    // The empty seed statement keeps the counter running on from minID instead of
                    // rereading the table maximum.
                    gsql.Append(GetModuleGsql(item, minID, maxID, "",pubMenu));
                }
                else
                {
                    // Each newly inserted module rereads the highest menu item ID, so its items
                    // continue from whatever the table already holds.
                    gsql.Append(GetModuleGsql(item, minID, maxID, "select @menu_item_id=isnull(MAX(F_ID),0) from T_PTL_MENU_ITEM;",pubMenu));
                }
                
            }
          
            gsql.Append(scriptEnd);
            return gsql.ToString();
        }

        /// <summary>
        /// Publish-style variant that always builds menus and deletes nothing; minID and maxID
        /// still bound the new module IDs.
        /// </summary>
        private string GetGsql(IBizFormInfo[] bizForms, int minID, int maxID)
        {
            IList<ModuleInfo> lst = ConvertToModuleInfo(bizForms);
            StringBuilder gsql = new StringBuilder();
            gsql.AppendLine(scriptHead);
            foreach (var item in lst)
            {
                item.ModuleId = 0;
                item.ModuleType = 1;
                item.OrderNo = 0;
                item.Enabled = true;
                item.CreateUser = 0;
                item.CreateDate = DateTime.Now;
                item.IsCustom = false;
                item.Deleted = false;

                gsql.Append(GetModuleGsql(item, minID, maxID, @"select @menu_item_id=isnull(MAX(F_ID),0) from T_PTL_MENU_ITEM;",true));
            }

            gsql.Append(scriptEnd);
            return gsql.ToString();
        }

        /// <summary>
        /// Joins moduleSqlStr1 with either moduleSqlStr2 or a bare pair of END statements, so the
        /// IF/ELSE it opens is closed either way. AppendFormat treats every brace in the template
        /// as a placeholder, so any literal brace added to the SQL must be doubled.
        /// </summary>
        private StringBuilder GetModuleGsql(ModuleInfo module, int minID, int maxID, string sql,bool pubMenu)
        {
            var sb = new StringBuilder();
            string template = moduleSqlStr1;
            if (pubMenu) template += moduleSqlStr2;
            else template+= @"END;
                                    END;";

            // A null module adds no SQL. Booleans are written as True/False and numbers as plain
            // text; only the string arguments pass through EscapeSql.
            if (module != null)
                sb.AppendFormat(template,
                    EscapeSql(module.ModuleCode),
                    EscapeSql(module.ModuleName),
                    EscapeSql(module.LinkUrl),
                    module.ModuleType,
                    module.OrderNo,
                    module.Enabled,
                    module.Deleted,
                    EscapeSql(module.Description),
                    module.IsCustom,
                    "now()",
                    module.CreateUser,
                    EscapeSql(module.BizFullCode), 
                    module.PermissionControl,
                    minID,
                    maxID,
                    sql);
            return sb;
        }

        /// <summary>
        /// Doubles single quotes, so a value like it's becomes it''s inside the N'...' literals;
        /// null passes through and AppendFormat writes it as an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 把业务表单列表转换为门户参数
        /// </summary>
        /// <param name="bizForms"></param>
        /// <returns></returns>
        private static List<ModuleInfo> ConvertToModuleInfo(IEnumerable<IBizFormInfo> bizForms)
        {
            // Flattens the published pages of all forms into one list, in form order and then page
            // order.
            List<ModuleInfo> lst = new List<ModuleInfo>();

            foreach (IBizFormInfo bizForm in bizForms)
            {
                List<ModuleInfo> lstPortal = ConvertToPortalPage(bizForm);
                if (lstPortal != null && lstPortal.Count > 0)
                {
                    lst.AddRange(lstPortal );
                }
            }
            return lst;
        }

        /// <summary>
        /// 转换为门户页面
        /// </summary>
        /// <param name="bizForm"></param>
        /// <returns></returns>
        private static List<ModuleInfo> ConvertToPortalPage(IBizFormInfo bizForm)
        {
            List<ModuleInfo> lstPortal = new List<ModuleInfo>();
         
            // Empty when the form has no metadata-object default activity; then only custom pages
            // get publish-by-default.
            string homePageFullName = GetDefaultPageFullName(bizForm);

            BizFormPublishConfig config = new BizFormPublishConfig(bizForm);

            foreach (var data in bizForm.Pages)
            {
                bool isPublish = false;
                // Per-page settings from the form's publish configuration, looked up by page full
                // name.
                IDictionary<string, string> pageConfig = config.GetConfig(data.FullName);
                // Custom pages and the default page are published unless IsPublish holds something
                // other than true (any case). Every other page needs IsPublish set to true.
                // Example: a plain page with no IsPublish entry is skipped, while the default page
                // with no entry is published.
                if (data is IBizCustomPageInfo || data.FullName==homePageFullName)
                {
                    //如果是自定义页面或默认页面
                    if (!pageConfig.ContainsKey("IsPublish"))
                    {
                        isPublish = true;
                    }
                    else
                        isPublish = pageConfig["IsPublish"].ToLower() == "true";
                }
                else
                {
                    //非自定义页面
                    isPublish = pageConfig.ContainsKey("IsPublish") && pageConfig["IsPublish"].ToLower() == "true";
                }
                if (isPublish)
                    lstPortal.Add(ConvertToPortalModule(data, bizForm));
            }
            return lstPortal;
        }

        public static string GetDefaultPageFullName(IBizFormInfo bizForm)
        {
            string homePageFullName = string.Empty;
            // Only a metadata-object default activity names a page; any other activity type leaves
            // the result empty.
            if (bizForm.DefaultActivity != null && bizForm.DefaultActivity.ActivityType == VALRELIO.Runtime.Metadata.Model.BizComponent.BizActivityType.MetadataObject)
            {
                homePageFullName = bizForm.DefaultActivity.MetadataObjectName;
            }
            return homePageFullName;
        }

        private static ModuleInfo ConvertToPortalModule(IBizPageBaseInfo data, IBizFormInfo bizForm)
        {
            // ModuleCode joins form and page full names with $, so form A.B and page P give A.B$P.
            // moduleSqlStr1 matches on this code to choose between update and insert, so it must
            // stay the same across publishes.
            ModuleInfo module = new ModuleInfo
            {
                BizFullCode = bizForm.FullName,
                ModuleCode = string.Format("{0}${1}", bizForm.FullName, data.FullName),
                Description = data.Description.ToString(),
                PermissionControl = data.NeedAuth
            };

            // Dynamic publish uses the form's alias and default activity URL for every page of the
            // form, an empty URL when it has no default activity; otherwise each page uses its own
            // values.
            if (bizForm.ExtData.HasExtendData("S_DynamicPublish") && bizForm.ExtData.GetValue("S_DynamicPublish").ToLower() == "true")
            {
                // A blank or whitespace-only alias falls back to the form name; a non-blank alias
                // is used untrimmed.
                module.ModuleName = bizForm.Alias.ToString().Trim() == "" ? bizForm.Name : bizForm.Alias.ToString();
                module.LinkUrl = bizForm.DefaultActivity?.Url;
            }
            else
            {
                // Same fallback per page: a blank alias uses the page name.
                module.ModuleName = data.Alias.ToString().Trim() == "" ? data.Name : data.Alias.ToString();
                module.LinkUrl = data.Url;
            }
            return module;
        }
    }
}
