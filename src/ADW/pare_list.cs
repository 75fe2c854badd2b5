/*
 * Preview classes that differ only in their fixed item count. Each count is available both
 * statically, for static field initializers such as grpInfoEdit.max_item, and through the
 * get_max_item override.
 */
using System.Windows.Forms;

namespace ADW {
    class newcreate_preview: preview{
		static int max_item = 10;
	public static int get_max_item_static(){
		return max_item;}
	public override int get_max_item(){
		return max_item;}}

class grpcreate_preview: preview{
		static int max_item = 8;
	public static int get_max_item_static(){
		return max_item;}
	public override int get_max_item(){
		return max_item;}}

class pccreate_preview: preview{
		static int max_item = 8;
	public static int get_max_item_static(){
		return max_item;}
	public override int get_max_item(){
		return max_item;}}
class listedit_preview: preview{
		static int max_item = 10;
	public static int get_max_item_static(){
		return max_item;}
	public override int get_max_item(){
		return max_item;}}
class pcedit_preview: preview{
		static int max_item = 5;
	public static int get_max_item_static(){
		return max_item;}
	public override int get_max_item(){
		return max_item;}}
class grpinfoedit_preview: preview{
		static int max_item = 8;
	public static int get_max_item_static(){
		return max_item;}
	public override int get_max_item(){
		return max_item;}}
}
