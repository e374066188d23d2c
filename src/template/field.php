<?php // Field {{FldName}} of table {{TblName}}
$field = ["name" => "{{FldName}}", "var" => "{{FldVar}}", "table" => "{{TblVar}}"]; ?>
