<?php // {{TblCaption}}: list of table {{TblName}} ({{TblType}})
include_once "phpfn.php";
$rows = ew_ExecuteRows("SELECT * FROM {{TblName}}"); ?>
