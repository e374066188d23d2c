<?php // {{TblCaption}}: report {{TblName}} ({{TblReportType}})
include_once "phpfn.php";
$rows = ew_ExecuteRows("SELECT * FROM {{TblName}}"); ?>
